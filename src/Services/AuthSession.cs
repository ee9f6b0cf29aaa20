/*
 * Keeps one process-wide login session: tokens, user identity, the login organization and a chosen
 * workspace, all reached through Current. The first access to Current builds the instance, whose
 * constructor restores state from a JSON file under the local application data folder. Each
 * mutator changes memory first and then rewrites or deletes that file, and file errors are logged
 * rather than thrown. Accounts is never written to the file, so after a restart it stays empty
 * until SetAccounts is called again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace VelnoRo.Rhino.Services;

/// <summary>
/// Holds authentication state: tokens, user info, and org info.
/// Shared access via AuthSession.Current.
/// </summary>
public sealed class AuthSession
{
    // ── Singleton ────────────────────────────────────────────────────────
    public static AuthSession Current => _instance.Value;

    /// <summary>
    /// Starts empty and is replaced only by SetAccounts or Clear; entries always have a non-empty
    /// Id.
    /// </summary>
    public IReadOnlyList<Account> Accounts { get; private set; } = new List<Account>();
    // ── State ────────────────────────────────────────────────────────────
    private AuthSession() { Load(); }

    public string? AccessToken { get; private set; }
    public string? RefreshToken { get; private set; }
    public DateTime? ExpiresAt { get; private set; }
    public string? UserId { get; private set; }
    public string? UserEmail { get; private set; }
    public string? UserFullName { get; private set; }
    public string? OrgId { get; private set; }
    public string? OrgName { get; private set; }
    public string? OrgSlug { get; private set; }
    public string? SelectedOrgId { get; private set; }

    /// <summary>
    /// Only checks that a token is present; expiry is judged separately by IsTokenExpired.
    /// </summary>
    public bool IsLoggedIn => !string.IsNullOrEmpty(AccessToken);
    /// <summary>
    /// Falls back from full name to email to "Unknown" when the earlier value is null or empty.
    /// </summary>
    public string DisplayName => string.IsNullOrEmpty(UserFullName) ? (string.IsNullOrEmpty(UserEmail) ? "Unknown" : UserEmail) : UserFullName;
    public string? ActiveOrgId => string.IsNullOrEmpty(SelectedOrgId) ? OrgId : SelectedOrgId;
    /// <summary>
    /// Looks the active id up in Accounts and uses the login OrgName when no account matches, for
    /// example while Accounts is still empty after a restart.
    /// </summary>
    public string? ActiveOrgName => Accounts?.FirstOrDefault(a => a.Id == ActiveOrgId)?.Name ?? OrgName;

    /// <summary>True if access token is within 60 s of expiry.</summary>
    public bool IsTokenExpired => ExpiresAt.HasValue && DateTime.UtcNow >= ExpiresAt.Value.AddSeconds(-60);

    // ── Mutations ─────────────────────────────────────────────────────────
    public void SetLogin(
        string accessToken,
        string refreshToken,
        DateTime? expiresAt,
        string userId,
        string userEmail,
        string userFullName,
        string? orgId,
        string? orgName,
        string? orgSlug)
    {
        // All fields are overwritten, so any field the caller passes as null becomes null;
        // SelectedOrgId and Accounts are left as they were.
        AccessToken = accessToken;
        RefreshToken = refreshToken;
        ExpiresAt = expiresAt;
        UserId = userId;
        UserEmail = userEmail;
        UserFullName = userFullName;
        OrgId = orgId;
        OrgName = orgName;
        OrgSlug = orgSlug;
        Save();
    }

    /// <summary>Called after a successful token refresh.</summary>
    public void UpdateTokens(string accessToken, string? refreshToken, DateTime? expiresAt)
    {
        AccessToken = accessToken;
        // An empty or null refresh token keeps the previous one, but ExpiresAt is always replaced,
        // and a null value makes IsTokenExpired report false.
        if (!string.IsNullOrEmpty(refreshToken)) RefreshToken = refreshToken;
        ExpiresAt = expiresAt;
        Save();
    }

    public void SetAccounts(List<Account> accounts)
    {
        // Null entries and entries without an Id are dropped. If the current selection is absent,
        // the login OrgId is used when listed, otherwise the first account; for example, with
        // accounts [A, B] and OrgId C, the selection becomes A, and an empty list gives null.
        Accounts = (accounts ?? new List<Account>()).Where(a => a != null && !string.IsNullOrEmpty(a.Id)).ToList();
        if (!Accounts.Any(a => a.Id == SelectedOrgId))
            SelectedOrgId = Accounts.Any(a => a.Id == OrgId) ? OrgId : Accounts.FirstOrDefault()?.Id;
        Save();
    }

    public bool SelectWorkspace(string orgId)
    {
        // Returns true only when the id is non-empty, belongs to Accounts and differs from the
        // current selection; the file is rewritten only in that case.
        if (string.IsNullOrEmpty(orgId)) return false;
        if (!Accounts.Any(a => a.Id == orgId)) return false;
        if (orgId == SelectedOrgId) return false;
        SelectedOrgId = orgId;
        Save();
        return true;
    }

    public void Clear()
    {
        AccessToken = null;
        RefreshToken = null;
        ExpiresAt = null;
        UserId = null;
        UserEmail = null;
        UserFullName = null;
        OrgId = null;
        OrgName = null;
        OrgSlug = null;
        Accounts = new List<Account>();
        SelectedOrgId = null;
        // Memory is reset before the file is removed, so the session is logged out even if
        // deletion fails.
        Delete();
    }

    // ── Persistence ───────────────────────────────────────────────────────
    private static string SessionPath =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "VelnoRo", "session.json");

    private void Save()
    {
        try
        {
            var json = new Persisted
            {
                AccessToken = AccessToken,
                RefreshToken = RefreshToken,
                ExpiresAt = ExpiresAt,
                UserId = UserId,
                UserEmail = UserEmail,
                UserFullName = UserFullName,
                OrgId = OrgId,
                OrgName = OrgName,
                OrgSlug = OrgSlug,
                SelectedOrgId = SelectedOrgId
            };
            var p = SessionPath;
            // Creates the VelnoRo folder on first save and does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(p)!);
            // Replaces the whole file on each save.
            File.WriteAllText(p, JsonSerializer.Serialize(json));
        }
        catch (Exception ex)
        {
            Utils.ExportLogger.Warn($"Could not save session: {ex.Message}");
        }
    }

    private void Load()
    {
        try
        {
            var p = SessionPath;
            if (!File.Exists(p)) return;
            var json = JsonSerializer.Deserialize<Persisted>(File.ReadAllText(p));
            // A saved session without a refresh token is ignored, leaving every field null.
            if (json == null || string.IsNullOrEmpty(json.RefreshToken)) return;
            AccessToken = json.AccessToken;
            RefreshToken = json.RefreshToken;
            ExpiresAt = json.ExpiresAt;
            UserId = json.UserId;
            UserEmail = json.UserEmail;
            UserFullName = json.UserFullName;
            OrgId = json.OrgId;
            OrgName = json.OrgName;
            OrgSlug = json.OrgSlug;
            SelectedOrgId = json.SelectedOrgId;
            Utils.ExportLogger.Info($"Restored saved session for {DisplayName}");
        }
        catch (Exception ex)
        {
            Utils.ExportLogger.Warn($"Could not load session: {ex.Message}");
        }
    }

    private void Delete()
    {
        try
        {
            // The path is built twice here, and a missing file counts as success.
            if (File.Exists(SessionPath)) File.Delete(SessionPath);
        }
        catch (Exception ex)
        {
            Utils.ExportLogger.Warn($"Could not delete session: {ex.Message}");
        }
    }

    /// <summary>
    /// Lazy builds the session only once, on the first read of Current, which also runs Load.
    /// </summary>
    private static readonly Lazy<AuthSession> _instance = new(() => new AuthSession());

    /// <summary>
    /// Workspace entry supplied through SetAccounts; Id is the key compared with SelectedOrgId and
    /// OrgId.
    /// </summary>
    public sealed class Account
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? Slug { get; set; }
        public string? Role { get; set; }
    }

    // ── Persistence DTO ───────────────────────────────────────────────────
    private sealed class Persisted
    {
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public string? UserId { get; set; }
        public string? UserEmail { get; set; }
        public string? UserFullName { get; set; }
        public string? OrgId { get; set; }
        public string? OrgName { get; set; }
        public string? OrgSlug { get; set; }
        public string? SelectedOrgId { get; set; }
    }
}
