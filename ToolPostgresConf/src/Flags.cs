namespace ToolPostgresConf
{
    public static class Flags
    {
        /// <summary>
        /// Starts false when the process starts; a successful login sets it to true, and a failed
        /// login or a change of host sets it back to false.
        /// </summary>
        public static bool EsteConectat = false;
    }
}
