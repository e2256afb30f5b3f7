/// <summary>
/// Categories for messages; the default value, zero, is Undefined.
/// </summary>
public enum MessageType
{
    Undefined,
    Success,
    Error,
    Warning,
    Information,
    CustomError,
    Validation
}
