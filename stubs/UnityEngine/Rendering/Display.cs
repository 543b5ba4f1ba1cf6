// Stand-in for UnityEngine.Display: one display; the system size is settable by the host and tests.
namespace UnityEngine
{
    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth { get; set; } = 1920;

        public int systemHeight { get; set; } = 1080;

        public int renderingWidth => Screen.width;

        public int renderingHeight => Screen.height;
    }
}
