/// <summary>
/// Implementers report through Validate whether they pass their own checks.
/// </summary>
public interface IValidatable
{
    bool Validate();
}
