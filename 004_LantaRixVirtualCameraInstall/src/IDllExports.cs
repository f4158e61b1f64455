namespace LantaRix.VirtualCamera.Install;

// Mockable boundary over the standard COM entry points exported by the source filter
// DLLs.
public interface IDllExports
{
    /// <summary>
    /// Both return the raw COM status code of the exported entry point.
    /// </summary>
    int Register();
    int Unregister();
}
