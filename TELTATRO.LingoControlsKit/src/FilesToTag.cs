/*
 * Names three file selections for tagging, stored as the integers 0 to 2.
 */
namespace TELTATRO.LingoControlsKit
{
  using TELTATRO;
  using TELTATRO.CoreKit;
  
  public enum FilesToTag : int
  {
    RecentlyCompleted = 0,
    AllCompleted = 1,
    AllFiles = 2,
  }
}
