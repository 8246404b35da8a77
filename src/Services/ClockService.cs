using System.Globalization;

namespace BriviRio.Services;

/// <summary>
/// The shop's clock. The setting TestClock:UtcNow, when set, stands in for the real time, so the
/// return time limits can be tried on another date.
/// </summary>
public class ClockService(IConfiguration cfg)
{
    private string? Override => cfg["TestClock:UtcNow"];

    public bool IsOverridden => !string.IsNullOrWhiteSpace(Override);

    public DateTime UtcNow => IsOverridden
        ? DateTime.Parse(Override!, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)
        : DateTime.UtcNow;
}
