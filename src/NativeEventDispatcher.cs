/// <summary>
/// Broadcasts new A/B tag events; the delegate starts as a no-op.
/// </summary>
public static class NativeEventDispatcher 
{
  public delegate void EventDelegate();

  public static EventDelegate NewABTag = () => { /* do nothing */ };

  public static void FireNewABTag()
  {
    NewABTag();
  }
}
