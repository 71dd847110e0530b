/*
 * Bit flags for transformers: None is zero and Beta is the lowest bit, value 1.
 */
using System;

namespace TransformClipboard
{
    [Flags]
    public enum TransformerFlags
    {
        None = 0,
        Beta = 1 << 0,
    }
}
