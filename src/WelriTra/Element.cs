/// <summary>
/// Element of a card. Read from the server as upper case names (WATER, FIRE...).
/// </summary>
public enum Element
{
	None,
	Water,
	Fire,
	Ice,
	Earth,
	Light,
	Dark,
	Ether
}
