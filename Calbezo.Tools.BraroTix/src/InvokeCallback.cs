namespace Calbezo.Tools.BraroTix
{
    /// <summary>
    /// Separate type from Calbezo.Tools.BraroTix.UserControls.InvokeCallback, and not
    /// interchangeable with it.
    /// </summary>
    internal delegate void InvokeCallback();
}
