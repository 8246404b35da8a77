namespace BriviRio.Services;

/// <summary>Short messages for the visitor; MainLayout shows each one.</summary>
public class ToastService
{
    public event Action<string>? Shown;

    public void Show(string message) => Shown?.Invoke(message);
}
