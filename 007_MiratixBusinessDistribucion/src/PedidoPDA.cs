/// <summary>
/// Empty class with only a parameterless constructor and no state.
/// </summary>
public class PedidoPDA
{
	#region Constructors

	public PedidoPDA() { }

	#endregion
}
