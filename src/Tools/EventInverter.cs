/*
 * Re-raises a received bool as its negation on Target, for wiring UnityEvents.
 */
namespace Tools
{
	public class EventInverter : UnityEngine.MonoBehaviour
	{
		public UnityEventWithBool Target = new UnityEventWithBool();

		public void Invert(bool b)
		{
			if (this.Target != null)
				this.Target.Invoke(!b);
		}
	}
}
