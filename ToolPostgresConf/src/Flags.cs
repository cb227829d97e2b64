namespace ToolPostgresConf
{
    public static class Flags
    {
        /// <summary>
        /// Starts false when the process starts; this code never sets it to true.
        /// </summary>
        public static bool EsteConectat = false;
    }
}
