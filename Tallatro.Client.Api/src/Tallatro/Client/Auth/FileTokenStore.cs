using System.Text.Json;
using Microsoft.AspNetCore.DataProtection;
using Tallatro.Shared.DTOs.Auth;

namespace Tallatro.Client.Auth;

/// <summary>
/// Keeps the tokens in the application data folder (Tallatro), protected with Data Protection.
/// </summary>
public sealed class FileTokenStore(IDataProtectionProvider dataProtection) : ITokenStore
{
    private readonly IDataProtector _protector = dataProtection.CreateProtector("Tallatro.Tokens");

    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tallatro", "tokens.dat");

    public TokenResponse? Current { get; private set; }

    /// <summary>
    /// A missing file, a blob the key ring cannot read, or bad JSON all load as no tokens.
    /// </summary>
    public async Task<TokenResponse?> LoadAsync()
    {
        try
        {
            Current = JsonSerializer.Deserialize<TokenResponse>(_protector.Unprotect(await File.ReadAllTextAsync(FilePath)));
        }
        catch
        {
            Current = null;
        }
        return Current;
    }

    public async Task SaveAsync(TokenResponse tokens)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        await File.WriteAllTextAsync(FilePath, _protector.Protect(JsonSerializer.Serialize(tokens)));
        Current = tokens;
    }

    public Task ClearAsync()
    {
        File.Delete(FilePath);
        Current = null;
        return Task.CompletedTask;
    }
}
