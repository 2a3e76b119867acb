namespace Oblatix.ManicTime.Shared.Reporting
{
    public class ReportFolder
    {
        public int FolderId { get; set; }
    }

    public class ReportGroup
    {
        public int GroupId { get; set; }

        public int? FolderId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>A set of groups; on a tag timeline its name is the tag combination.</summary>
    public class ReportGroupList
    {
        public int GroupListId { get; set; }

        public int[] GroupIds { get; set; }

        public string Name { get; set; }
    }
}
