/// <summary>
/// An exception that carries no data beyond its type.
/// </summary>
internal sealed class MarkerException : Exception
{
  public MarkerException()
  {
  }
}
