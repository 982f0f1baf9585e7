namespace Conference.Shared.Helpers
{
    /// <summary>
    /// Imported statically by the models; the enums themselves live in Conference.Shared.Model so
    /// that services and screens reach them too.
    /// </summary>
    public static class EnumsHelper
    {
    }
}
