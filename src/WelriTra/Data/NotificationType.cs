/*
 * Lists two notification types, Message as 0 and LeaderboardEnd as 1.
 */
using Tools;


namespace WelriTra.Data
{
  public enum NotificationType
  {
    Message,
    LeaderboardEnd,
  }

}
