namespace Attain.Core.Admin;

/// <summary>
/// The layer a usage row was logged from, as the log writers number it (LogWriterBase, DbLog):
/// an "API..." component is 3, a "...UI" component 2, any other (the core/model) 1.
/// </summary>
internal static class Layer
{
    public const int Model = 1;
    public const int Ui = 2;
    public const int Api = 3;
}
