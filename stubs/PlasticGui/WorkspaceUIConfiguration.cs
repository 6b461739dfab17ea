// Stand-in for the maker's PlasticGui workspace UI configuration: the filters of each view of a
// workspace (current filters, saved filters, the Branch Explorer's display options), kept as JSON
// in the user config folder, views/<workspace id>.conf.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Configuration
{
    public class WorkspaceUIConfiguration
    {
        public class ViewFilters
        {
            public BranchFilter BranchFilter { get; set; }
            public UserFilter UserFilter { get; set; }
            public DateFilter DateFilter { get; set; }
        }

        /// <summary>
        /// The Branch Explorer's filters and display options.
        /// </summary>
        public class DisplayOptionsConfig : ViewFilters
        {
            public bool DisplayOnlyRelevantChangesets { get; set; }
            public bool DisplayOnlyPendingToMergeBranches { get; set; }
            public bool ShowRelatedBranches { get; set; }
        }

        /// <summary>
        /// The status filters start with every status, which filters nothing out.
        /// </summary>
        public class CodeReviewsFilters : ViewFilters
        {
            public UserFilter ReviewerFilter { get; set; }
            public CodeReviewStatus StatusFilter { get; set; } = ALL_STATUSES;
            public CodeReviewStatus ReviewersStatusFilter { get; set; } = ALL_STATUSES;
        }

        public DisplayOptionsConfig DisplayOptions { get; set; } = new DisplayOptionsConfig();
        public ViewFilters BranchesViewFilters { get; set; } = new ViewFilters();
        public ViewFilters ChangesetsViewFilters { get; set; } = new ViewFilters();
        public ViewFilters LabelsViewFilters { get; set; } = new ViewFilters();
        public ViewFilters ShelvesViewFilters { get; set; } = new ViewFilters();
        public ViewFilters AttributesViewFilters { get; set; } = new ViewFilters();
        public CodeReviewsFilters CodeReviewsViewFilters { get; set; } = new CodeReviewsFilters();

        public List<BranchFilter> BranchFilters { get; set; } = new List<BranchFilter>();
        public List<UserFilter> UserFilters { get; set; } = new List<UserFilter>();
        public List<DateFilter> DateFilters { get; set; } = new List<DateFilter>();

        /// <summary>
        /// The workspace's configuration as it was last saved; a new one when none was.
        /// </summary>
        public static WorkspaceUIConfiguration Load(WorkspaceInfo wkInfo)
        {
            string file = GetFile(wkInfo);

            if (!File.Exists(file))
                return new WorkspaceUIConfiguration();

            return JsonSerializer.Deserialize<WorkspaceUIConfiguration>(File.ReadAllText(file), OPTIONS);
        }

        public void Save(WorkspaceInfo wkInfo)
        {
            File.WriteAllText(GetFile(wkInfo), JsonSerializer.Serialize(this, OPTIONS));
        }

        static string GetFile(WorkspaceInfo wkInfo)
        {
            return Path.Combine(UserConfigFolder.GetSubFolder("views"), wkInfo.Id + ".conf");
        }

        const CodeReviewStatus ALL_STATUSES =
            CodeReviewStatus.UnderReview | CodeReviewStatus.Reviewed | CodeReviewStatus.ReworkRequired;

        static readonly JsonSerializerOptions OPTIONS = new JsonSerializerOptions
        {
            WriteIndented = true,
            IncludeFields = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() },
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
    }
}
