/*
 * Actions for an already existing project, with Error as the only member.
 */
namespace Runner.Core.Settings
{
  public enum ExistingProjectActionType
  {
    Error,
  }
}
