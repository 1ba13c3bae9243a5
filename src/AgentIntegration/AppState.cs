/*
 * Models the application's state as a tree of settable objects that ToJson serializes with
 * Newtonsoft.Json, indented by default. Every child object, list and string starts non-null, so a
 * freshly built AppState serializes in full with empty values rather than nulls.
 */
using Newtonsoft.Json;

namespace AI.AgentIntegration
{
    // Root application state
    public class AppState
    {
        // Serialization helpers
        public string ToJson(bool indented = true) => JsonConvert.SerializeObject(this, indented ? Formatting.Indented : Formatting.None);
        public UIState UI { get; set; } = new();
        public FileState File { get; set; } = new();
        public NavigationState Navigation { get; set; } = new();
        public SystemState System { get; set; } = new();
        public AgentState Agent { get; set; } = new();
    }

    // UI related state
    public class UIState
    {
        public string ActiveTab { get; set; } = string.Empty;
        public List<string> OpenTabs { get; set; } = new();
        public string FocusedControl { get; set; } = string.Empty;
    }

    // File-related state
    public class FileState
    {
        public bool HasUnsavedChanges { get; set; }
        public string ActiveFilePath { get; set; } = string.Empty;
        public string FileType { get; set; } = string.Empty;
    }

    // Navigation state
    public class NavigationState
    {
        /// <summary>
        /// Starts at "Home" rather than empty, so a new state already names a view.
        /// </summary>
        public string CurrentView { get; set; } = "Home";
        public List<string> NavigationStack { get; set; } = new();
    }

    // Application system state
    public class SystemState
    {
        public bool IsBusy { get; set; }
        public bool ModalOpen { get; set; }
        /// <summary>
        /// Set when the object is constructed, in UTC, and not updated by anything shown here.
        /// </summary>
        public DateTime LastActionTimeUtc { get; set; } = DateTime.UtcNow;
    }

    // Agent-related state
    public class AgentState
    {
        /// <summary>
        /// Left unset, it holds the enum's zero value.
        /// </summary>
        public AgentMode Mode { get; set; }
        public string LastCommand { get; set; } = string.Empty;
        public string LastResult { get; set; } = string.Empty;
    }
}
