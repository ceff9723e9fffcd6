// Stand-in for the FDT 1.2 COM interop assembly Jigfdt.Fdt100: only the interfaces and members
// that this DTM and its frame stand-in call. There is no COM here; the frame stand-in
// (stubs/FdtFrame) implements the frame side in plain C#.
namespace Jigfdt.Fdt100
{
    /// <summary>The DTM business object as the frame sees it.</summary>
    public interface IDtm
    {
    }

    /// <summary>A DTM user interface that the frame embeds.</summary>
    public interface IDtmActiveXControl
    {
        bool Init(string invokeId, string functionCall, IDtm dtm);
        bool PrepareToRelease();
    }

    /// <summary>The frame's container services for a DTM.</summary>
    public interface IFdtContainer
    {
        bool SaveRequest(string systemTag);
    }

    /// <summary>Events a DTM reports to the frame.</summary>
    public interface IDtmEvents
    {
        void OnApplicationClosed(string invokeId);
    }

    /// <summary>The frame's services for embedded DTM user interfaces.</summary>
    public interface IFdtActiveX
    {
        bool CloseActiveXControlRequest(string invokeId);
    }
}
