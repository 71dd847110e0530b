/*
 * A transformer that leaves text unchanged and only marks list positions. The group constructor
 * copies the group's display name, so that row shows as a section heading; unnamed instances show
 * as lines.
 */
namespace TransformClipboard
{
	public class ListSeperatorTransformer : TextTransformerBase
	{
		private const int TOP_RANK = 0;

		public ListSeperatorTransformer() : this(TOP_RANK)
		{
			
		}

		public ListSeperatorTransformer(GroupSortOrder gso)
		{
			Name = gso.DisplayName;
			HelpText = string.Empty;
			Rank = TOP_RANK;
			Group = gso;
		}

		public ListSeperatorTransformer(int rank)
		{
			Name = string.Empty;
			HelpText = string.Empty;
			Rank = rank;
		}

		/// <summary>
		/// A soft line is enabled only for a rank above zero.
		/// </summary>
		public static ListSeperatorTransformer GetSoftLine(GroupSortOrder gso,  int rankInGroup)
		{
			return new ListSeperatorTransformer()
			{
				Name = string.Empty,
				Enabled = rankInGroup > 0,
				HelpText = string.Empty,
				Group = gso,
				Rank = rankInGroup
			};
		}

		public override void Transform(ref string str)
		{
		}
	}
}
