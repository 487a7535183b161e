/*
 * Expands configured paths and classifies them. Expansion substitutes environment variables and
 * then user variables, and trims the result. The other helpers inspect characters to find
 * forbidden file name characters and to detect drive or double-separator roots, and IsRelativePath
 * combines that root check with the framework's rooted test.
 */
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;

internal static class PathHelper
{
  public static string ExpandPath(string? input, IEnvironmentDescription environment)
  {
    if (string.IsNullOrEmpty(input))
    {
      return string.Empty;
    }

    input = environment.ExpandEnvironmentVariables(input);
    // User variables are expanded second, so text produced by the environment step is also open to
    // user substitution.
    input = environment.ExpandUserVariables(input);

    return input.Trim();
  }

  public static bool ContainsInvalidFileNameChars(string? pathWithFilename)
  {
    if (pathWithFilename is null)
    {
      return false;
    }

    // Only the six characters rejected by IsValidFileNameChar count, so separators and the colon
    // of a full path pass.
    return pathWithFilename.Any(character => !IsValidFileNameChar(character));
  }

  public static bool IsRelativePath(string path)
  {
    // With backslash separators, a rooted path that has no volume, such as "\temp" or "C:temp",
    // still counts as relative because IsVolumeRooted rejects both.
    return !Path.IsPathRooted(path) || (Path.DirectorySeparatorChar == '\\' && !IsVolumeRooted(path));
  }

  public static bool IsVolumeRooted(string path)
  {
    if (path is null)
    {
      return false;
    }

    if (path.Length < 2)
    {
      // It isn't fully qualified if it's empty
      return false;
    }

    if ((path.Length == 2) && IsDriveLetter(path[0]) && (path[1] == Path.VolumeSeparatorChar))
    {
      // C: is the only fully qualified string of length 2
      return true;
    }
    else if ((path.Length >= 3)
        && IsDriveLetter(path[0])
        && (path[1] == Path.VolumeSeparatorChar)
        && IsDirectorySeparator(path[2]))
    {
      // C:\ is valid and fully qualified
      return true;
    }
    else if ((path.Length >= 3)
        && IsDirectorySeparator(path[0])
        && IsDirectorySeparator(path[1]))
    {
      // \\ is fully qualified, as is \\?\
      return true;
    }

    return false;
  }

  public static bool IsDirectorySeparator(char c)
  {
    return (c == Path.DirectorySeparatorChar) || (c == Path.AltDirectorySeparatorChar);
  }

  public static bool IsDriveLetter(char value)
  {
    return ((value >= 'A') && (value <= 'Z')) || ((value >= 'a') && (value <= 'z'));
  }

  public static bool IsValidFileNameChar(char value)
  {
    switch (value)
    {
      case '*':
      case '?':
      case '"':
      case '<':
      case '>':
      case '|':
        return false;
      default:
        return true;
    }
  }
}
