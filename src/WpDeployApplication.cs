namespace WindowsPhoneCommands
{
    /// <summary>
    /// One entry of the deployed-apps cache: the product id without braces, the title read from
    /// the manifest and the alias the user gave it.
    /// </summary>
    public class WpDeployApplication
    {
        public string Guid { get; set; }
        public string Title { get; set; }
        public string RenameTitle { get; set; }
    }
}
