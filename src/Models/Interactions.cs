using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BriviRio.Models;

// The egg mini-game.
public enum EggType { Product, Blog, Event, Space }

/// <summary>
/// Phase starts at Shaking for every new progress row; Asleep is the only phase that waits on
/// elapsed days.
/// </summary>
public enum EggPhase
{
    Shaking, Asleep,   // activated, waiting for the agreed number of days to pass
    Found, Claimed
}

public class EggProgress
{
    public int Id { get; set; }
    public string UserId { get; set; } = "";
    public EggType EggType { get; set; }

    /// <summary>
    /// Raw counters kept per user and egg type; the status percent is worked out from these, not
    /// stored.
    /// </summary>
    public int Interactions { get; set; }
    public int Purchases    { get; set; }
    public int ActiveSeconds { get; set; }

    /// <summary>
    /// New rows begin Shaking, matching the default the status screen reads.
    /// </summary>
    public EggPhase Phase { get; set; } = EggPhase.Shaking;
    /// <summary>
    /// Null until the egg is claimed.
    /// </summary>
    public DateTime? ClaimedUtc { get; set; }

    // Set when an admin found this one while testing, so it can never be mistaken for
    // a real customer's progress.
    public bool Forced { get; set; }
}

// One row on the admin progress screen. Kept separate from EggProgress because the
// total includes activations and abandoned sessions, which is not something we store
// anywhere.
public class EggSummary
{
    // Distinct sessions, so an opening that is activated again and again counts once.
    public int Sessions { get; set; }
    /// <summary>
    /// Each count is a subset of the one above it, since an egg is activated before found and found
    /// before claimed.
    /// </summary>
    public int Activated { get; set; }
    public int Found { get; set; }
    public int Claimed { get; set; }

    /// <summary>
    /// Keyed by prize kind; a kind with no claims is simply absent rather than zero.
    /// </summary>
    public Dictionary<string, int> PrizesByKind { get; set; } = new();
}

/// <summary>
/// One customer's totals on the admin screen, using the same three counts as EggSummary.
/// </summary>
public record EggUserRow(string Name, string Email, int Activated, int Found, int Claimed);

// One point per trend bucket. Kept together because the page draws all three lines on
// a single chart and they only line up if they share labels and every series has a
// value for every bucket — including the ones where nobody did anything.
public class EggTrend
{
    /// <summary>
    /// All four lists must stay the same length, one entry per bucket, so index i means the same
    /// bucket in every series.
    /// </summary>
    public List<string> Labels { get; set; } = new();
    public List<decimal> Sessions { get; set; } = new();
    public List<decimal> Activated { get; set; } = new();
    public List<decimal> Found { get; set; } = new();
}

// What the page shows. Saying how far along it is, and exactly what is left — not just
// "keep shopping" — is what makes it something to work towards rather than a bug.
public class EggStatus
{
    public EggType Type { get; set; }
    public int Interactions { get; set; }
    public int Purchases    { get; set; }
    public int ActiveSeconds { get; set; }
    public EggPhase Phase { get; set; }

    /// <summary>
    /// Ready and Percent are filled in when the status is built; nothing here keeps them in step
    /// with the counters.
    /// </summary>
    public bool Ready { get; set; }
    public bool Forced { get; set; }

    // The most-behind of the three requirements, 0-100, for the progress bar.
    public int Percent { get; set; }

    // "2 more items" / "3 minutes more of shopping" / "ready to claim".
    public string Requirement { get; set; } = "";

    // How long until an activated egg is ready to be found, as text for the customer.
    // Only set once the phase is Asleep.
    public string Wait { get; set; } = "";
}
