/*
 * Reads a registry key's default value, or checks whether a key exists, given its path.
 */
namespace LantaRix.VirtualCamera.Shared;

public interface IRegistryView {
    string ReadDefaultValue(string keyPath);
    bool KeyExists(string keyPath);
}
