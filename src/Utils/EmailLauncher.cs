namespace VelmeRen.Utils
{
    public static class EmailLauncher
    {
        /// <summary>
        /// Opens a new mail to email through the system launcher.
        /// </summary>
        public static Task Open(string email)
        {
            return Launcher.OpenAsync($"mailto:{email}");
        }
    }
}
