/// <summary>
/// Pet ids. The int value names the pet's sprite ("User" + id) and dialog ("PetDialog" + id).
/// None is a challenge slot without a pet; the challenge head calls it EMPTY.
/// </summary>
public enum PetEnum
{
    None = 0,
    EMPTY = None,
    Pet_Bear = 1,
    Pet_Rabbit = 2,
    Pet_Goat = 3,
    Pet_Joke = 4,
    Pet_Pirate = 5,
    Pet_Anole1 = 6,
    Pet_Anole2 = 7,
    Pet_Anole3 = 8,
    Pet_Anole4 = 9,
}
