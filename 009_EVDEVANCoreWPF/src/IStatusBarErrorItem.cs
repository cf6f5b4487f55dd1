/*
 * Contract for objects exposing an associated StatusBarErrorItem instance.
 */
namespace EVDEVAN.Core.WPF
{
  public interface IStatusBarErrorItem
  {
    StatusBarErrorItem StatusBarErrorItem { get; }
  }
}
