/// <summary>
/// Holds the index in gameplay.Current_player of the car that a level shows; 0 until something sets it.
/// </summary>
public class inappurchase {
	public static int count;
}
