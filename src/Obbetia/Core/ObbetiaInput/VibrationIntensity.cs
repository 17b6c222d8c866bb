namespace Obbetia.Core.ObbetiaInput
{
    /// <summary>
    /// Vibration strength of the stylus. ObbetiaTarget sends the value as one digit of a
    /// four-character command, so every value is a single digit.
    /// </summary>
    public enum VibrationIntensity
    {
        Weak = 1,
        Medium = 2,
        Strong = 3
    }
}
