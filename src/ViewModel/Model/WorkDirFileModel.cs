/*
 * Plain data record for one file in a workspace working directory. It links workspace, directory,
 * stored file id, relative and full paths and an MD5 value; nothing is computed or checked here.
 */
namespace NorreNex.ViewModel.Model
{
    public class WorkDirFileModel
    {
        public string WorkdirFileId { get; set; }
        public int Ordinal { get; set; }
        public string WorkspaceId { get; set; }
        public string WorkdirId { get; set; }
        public string WorkdirFileName { get; set; }
        public string WorkdirFileDesc { get; set; }
        public string FileId { get; set; }
        public string WorkdirFileRelativepath { get; set; }
        public string WorkdirFilefullpath { get; set; }
        public string FileMd5 { get; set; }

    }
}
