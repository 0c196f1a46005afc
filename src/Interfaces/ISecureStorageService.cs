/*
 * Declares typed reading and writing of values stored under a string key.
 */
namespace EvlaLio.Client.Interfaces;

public interface ISecureStorageService
{
    Task<T> GetItemAsync<T>(string key);
    Task SetItemAsync<T>(string key, T value);
}
