namespace IxbeTia.Models
{
    /// <summary>
    /// The launcher's settings.json
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// Folder the game is installed in
        /// </summary>
        public string? GamePath { get; set; }
    }
}
