/*
 * Defines the Adjust environment choice and log levels numbered 1 (Verbose) to 7 (Suppress).
 */
namespace com.adjust.sdk
{
  public enum AdjustEnvironment
  {
    Sandbox,
    Production
  }

  public enum AdjustLogLevel
  {
    Verbose = 1,
    Debug = 2,
    Info = 3,
    Warn = 4,
    Error = 5,
    Assert = 6,
    Suppress = 7
  }
}
