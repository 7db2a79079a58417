/*
 * Mutable bundle of tree-filter settings; the constructor calls Reset, so a new instance and a
 * reset one hold identical defaults.
 */
using ModelBrowser.ViewModels;

namespace ModelBrowser
{
    public class FilterConfig
    {
        public TreeScope Scope { get; set; }
        public TreeType Type { get; set; }
        public int PhaseId { get; set; }
        public int LevelId { get; set; }
        public int FilterId { get; set; }
        public int WorksetId { get; set; }
        public int OptionId { get; set; }
        public int CreatorId { get; set; }
        public int EditorId { get; set; }
        public string KeyWords { get; set; }

        public FilterConfig()
        {
            Reset();
        }

        public void Reset()
        {
            Scope = TreeScope.Project;
            Type = TreeType.All;
            // Each id field defaults to -1, the same value the selection view models use as their
            // selectedId default.
            PhaseId = -1;
            LevelId = -1;
            FilterId = -1;
            WorksetId = -1;
            OptionId = -1;
            CreatorId = -1;
            EditorId = -1;
            KeyWords = "";
        }
    }
}
