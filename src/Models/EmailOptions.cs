using System.ComponentModel.DataAnnotations;

namespace BriviRio.Models;

public class EmailOptions
{
    public string Host { get; set; } = "";
    /// <summary>
    /// Port and UseStartTls go together; changing one without the other can break the connection.
    /// </summary>
    public int Port { get; set; } = 587;          // 587 = STARTTLS
    public bool UseStartTls { get; set; } = true;

    // SMTP AUTH login.
    public string User { get; set; } = "";
    /// <summary>
    /// Credentials for SMTP AUTH, loaded with the rest of the options.
    /// </summary>
    public string Password { get; set; } = "";

    /// <summary>
    /// Used as the sender for every outgoing email.
    /// </summary>
    public string FromAddress { get; set; } = "no-reply@brivirio.example";
    public string FromName { get; set; } = "BriviRio";

    // Owner copies of every email go to this address. Empty means no owner copies are
    // sent — there is no silent fallback.
    public string OwnerAddress { get; set; } = "";

    // Where emails are written when Host is empty. Relative paths resolve against the
    // app's content root. Set it to "" to turn this off — DO NOT set it to wwwroot:
    // pickup writes the full body including the recipient's Email, which must never be
    // served as a static file.
    public string PickupDirectory { get; set; } = "logs/outbox";
}

/// <summary>
/// Total is carried alongside UnitPrice and Quantity, so the email shows whatever total the caller
/// passes in.
/// </summary>
public record EmailLine(string Name, int Quantity, decimal UnitPrice, decimal Total, string? ImageUrl, string? Note);
/// <summary>
/// Content holds the whole file in memory.
/// </summary>
public record EmailAttachment(string FileName, byte[] Content, string ContentType);
