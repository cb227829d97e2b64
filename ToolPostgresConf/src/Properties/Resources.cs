// The images of PGConf.Properties.Resources are blank placeholders: the original pictures did not
// come with the code. Each is created once, so the same image is returned on every read.
namespace PGConf.Properties
{
    internal static class Resources
    {
        private static Bitmap? ssd_, hdd_, check_, uncheck_, planificator_, noplanificator_;

        internal static Bitmap SSD => ssd_ ??= new Bitmap(48, 48);
        internal static Bitmap HDD => hdd_ ??= new Bitmap(48, 48);
        internal static Bitmap check => check_ ??= new Bitmap(24, 24);
        internal static Bitmap uncheck => uncheck_ ??= new Bitmap(24, 24);
        internal static Bitmap planificator => planificator_ ??= new Bitmap(24, 24);
        internal static Bitmap noplanificator => noplanificator_ ??= new Bitmap(24, 24);
    }
}
