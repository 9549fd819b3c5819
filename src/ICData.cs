/*
 * Lets a build entry supply the command-line arguments for its build tool.
 */
namespace BuildTool
{
    internal interface ICData
    {
        string GetArgument();
    }
}
