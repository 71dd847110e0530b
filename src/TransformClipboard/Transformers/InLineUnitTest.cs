/*
 * Describes one test case for a text transformer (name, input, expected output) and runs it. Both
 * texts are unescaped, the transformer rewrites the input in place, and InLineUnitTestResult
 * grades the outcome. The grades are an exact pass; a dirty pass after line breaks are normalized
 * and each line trimmed; an error if an exception was caught; or a failure with the first
 * differing index. TestAll runs every test of each transformer, and TestOne runs the tests
 * matching a name case-insensitively. Both collect results in a set that reports pass and fail
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TransformClipboard.Transformers
{
    [Serializable]
    public class InLineUnitTest
    {
        public class InLineUnitTestResult
        {
            public enum TestResult {
                /// <summary>
                /// NOT_RUN is the starting value, and IsPass counts it as a pass.
                /// </summary>
                NOT_RUN = 0,
                FAIL, 
                ERROR,
                PASS,
                DIRTY_PASS
            }

            public override string ToString()
            {
                return string.Format("{0} = {1}", Result, TestName);
            }

            public const bool USE_DIRTY_MATCHING = true;

            public InLineUnitTestResult() : this("") { }

            public InLineUnitTestResult(string testName)
            {
                TestName = testName;
                Result = TestResult.NOT_RUN;
                Error = false;
                Message = "";
                Expected = "";
                Actual = "";
            }

            /// <summary>
            /// The message is formatted only when arguments are given, so text containing braces
            /// can be passed alone. Each call appends one line.
            /// </summary>
            public void WriteMessage(string message, params object[] args)
            {
                if (args != null && args.Length > 0)
                    message = String.Format(message, args);

                Message = Message + message + Environment.NewLine;
            }

            /// <summary>
            /// For "  a \r\n b  \r\n" all line breaks become "\n", each line is trimmed and the
            /// ends are trimmed, giving "a\nb".
            /// </summary>
            private string CleanString(string str)
            {
                if (string.IsNullOrEmpty(str))
                    return string.Empty;

                //clean up any funcky line breaks
                str = str.Replace(Environment.NewLine, "\n").Replace("\r\n", "\n").Replace("\n\r", "\n").Replace("\r", "\n");

                //chop off any spaces or newlines at the end AND BEGINNING of the string
                return string.Join("\n", str.Split('\n').Select(s => s.Trim())).Trim();
            }

            public void SetTestComplete(TextTransformerBase transformer)
            {
                TransformerName = transformer?.Name;

                // An exact match passes unless an exception was recorded.
                if (Expected == Actual && !Error)
                {
                    Result = TestResult.PASS;
                    return;
                }

                // The error check comes before dirty matching, so a run that threw is never graded
                // as a dirty pass.
                if (Error)
                {
                    Result = TestResult.ERROR;
                    return;
                }

                DirtyExpected = CleanString(Expected);
                DirtyActual = CleanString(Actual);
                if (DirtyExpected == DirtyActual)
                {
                    Result = TestResult.DIRTY_PASS;
                    return;
                }


                Result = TestResult.FAIL;
                // FailIndex is the first position where the cleaned strings differ, or the shorter
                // length when one is a prefix. "abc" against "abd" gives 2, and "ab" against "abc"
                // also gives 2.
                var minLength = (DirtyExpected.Length > DirtyActual.Length) ? DirtyActual.Length : DirtyExpected.Length;
                var i = 0;
                for (; i < minLength; i++)
                {
                    if (DirtyExpected[i] != DirtyActual[i])
                        break;
                }

                FailIndex = i;
            }

            public bool IsPass
            {
                get {
                    // A result never graded, as when Test gets a null transformer, still counts as
                    // passing.
                    return Result == TestResult.PASS || Result == TestResult.DIRTY_PASS || Result == TestResult.NOT_RUN;
                }
            }

            public string ResultMessage
            {
                get {
                    if (IsPass)
                        return TestName + " = " + Result.ToString();
                    if (Error)
                        return TestName + " = " + (string.IsNullOrWhiteSpace(Message) ? "Unknown Error" : "ERROR: " + Message);

                    // Reports the cleaned strings and an index into them, not the raw texts.
                    return string.Format("{0} = Failed @ {1}. Expected \"{2}\", Actual \"{3}\".", TestName, FailIndex, DirtyExpected, DirtyActual);
                }
            }

            public string TransformerName { get; set; }
            public string TestName { get; set; }
            public TestResult Result { get; private set; }
            public bool Error { get; set; }
            public string Message { get; set; }
            public string Expected { get; set; }
            public string Actual { get; set; }
            private string DirtyExpected { get; set; }
            private string DirtyActual { get; set; }
            private int FailIndex { get; set; }
        }

        [Serializable]
        public class InLineUnitTestResultSet : List<InLineUnitTestResult> {
            /// <summary>
            /// An empty set is reported as not passed, even though no test in it failed.
            /// </summary>
            public bool Passed { get { return (this.Count == 0) ? false : this.All(t => t.IsPass); } }

            public int PassCount { get { return this.Count(t => t.IsPass); } }

            public int FailCount { get { return this.Count(t => !t.IsPass); } }

            public override string ToString()
            {
                return String.Format("Test Set: {0} PASSED, {1} FAILED", PassCount, FailCount);
            }
        }
        public string Name { get; set; }
        public string ClipboardText { get; set; }
        public string ExpectedResult { get; set; }
        public bool Enabled { get; set; }
        public bool UseCommonEscapeSequences { get; set; }

        public InLineUnitTest()
        {
            Enabled = true;
            UseCommonEscapeSequences = true;
        }

        public InLineUnitTest(string name, string input, string expectedResult) : this()
        {
            Name = name;
            ClipboardText = input;
            ExpectedResult = expectedResult;

        }

        public InLineUnitTestResult Test(TextTransformerBase transformer)
        {
            // Names the result "transformer -> test", with "null" when no transformer is given.
            var testName = String.Format("{0} -> {1}", (transformer == null) ? "null" : transformer.Name, Name);
            var retVal = new InLineUnitTestResult(testName);

            Transmogrifier.ResetInfiniteLoopCounter();

            // Returns before running, leaving the result at NOT_RUN.
            if (transformer == null)
                return retVal;

            // Input and expected text are unescaped the same way, so escape sequences in test data
            // compare equal after transformation.
            var input = Tools.UnescapePseudoEscapeSequences(ClipboardText, UseCommonEscapeSequences);
            var expected = Tools.UnescapePseudoEscapeSequences(ExpectedResult, UseCommonEscapeSequences);

            try
            {
                // Transform rewrites input by reference, and that rewritten value becomes Actual.
                transformer.Transform(ref input);
                retVal.Expected = expected;
                // Actual is assigned only after Transform returns, so on an exception both stay
                // empty and the recorded error decides the result.
                retVal.Actual = input;
            }
            catch (Exception outer)
            {
                retVal.Error = true;
                retVal.WriteMessage("Exception in Test: {0} : {1}", testName, outer);
            }

            retVal.SetTestComplete(transformer);

            return retVal;
        }

        public static InLineUnitTestResultSet TestAll(IEnumerable<TextTransformerBase> transformerBases)
        {
            var retVal = new InLineUnitTestResultSet();
            
            // An empty or null sequence gives an empty result set, which reports Passed as false.
            if (transformerBases == null || transformerBases.Count() == 0)
                return retVal;

            foreach (var transformerBase in transformerBases)
            {
                Toolkit.Alerter.DebugStatic("Testing \"{0}\" with {1} test(s)", transformerBase.ToString(), transformerBase.UnitTests.Count);

                foreach (var test in transformerBase.UnitTests)
                {
                    // Null entries in a transformer's test list are skipped.
                    if (test == null)
                        continue;

                    var res = test.Test(transformerBase);

                    if (res != null)
                        retVal.Add(res);
                }
            }

            return retVal;
        }

        public static InLineUnitTestResultSet TestOne(TextTransformerBase ttb, string testName)
        {
            var retVal = new InLineUnitTestResultSet();
            // Every test whose name matches ignoring case is run, so duplicate names each produce
            // a result.
            var tests = ttb.UnitTests.Where((t) => t.Name.ToLower() == testName.ToLower());
            foreach (var test in tests)
            {
                Toolkit.Alerter.DebugStatic("TestOne: \"{0}\":\"{1}\".", ttb.ToString(), test.Name);
                var result = test.Test(ttb);
                if (result != null)
                    retVal.Add(result);
            }

            // No match yields only a debug warning and an empty set.
            if (retVal.Count == 0)
                Toolkit.Alerter.DebugStatic("WARNING: Failed to TestOne: \"{0}\":\"{1}\".", ttb.ToString(), testName);

            return retVal;
        }
    }
}
