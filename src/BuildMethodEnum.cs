/*
 * Build back-ends that an options entry can name in its Method field.
 */
namespace BuildTool
{

    internal enum BuildMethodEnum : byte
    {
        PyInstaller,
        Nuitka
    }
}
