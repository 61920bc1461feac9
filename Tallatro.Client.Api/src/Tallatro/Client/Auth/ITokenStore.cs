/*
 * Token persistence contract with async load, save and clear, and a synchronous Current that may
 * be null.
 */
using Tallatro.Shared.DTOs.Auth;
using System.Threading.Tasks;

namespace Tallatro.Client.Auth;
public interface ITokenStore
{
    Task<TokenResponse?> LoadAsync();
    Task SaveAsync(TokenResponse tokens);
    Task ClearAsync();
    TokenResponse? Current { get; }
}
