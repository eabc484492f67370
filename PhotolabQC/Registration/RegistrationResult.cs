/*
 * Declares a three-value result enum: Success, NeedsVerify or Failure.
 */
namespace PhotoLabQc.Registration
{
/// <summary>
/// Success is the enum's default value, because it is first.
/// </summary>
public enum RegistrationResult { Success, NeedsVerify, Failure }
}
