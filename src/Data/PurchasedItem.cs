/// <summary>
/// Every item the player can own or buy. The int value indexes CapsConfig.GameItems, the
/// "ItemName" localization keys and restore lists (UIFindData), so keep the numbers stable.
/// </summary>
public enum PurchasedItem
{
    None = 0,
    ItemPreGame_PlusStep = 1,
    ItemPreGame_AddEatColor = 2,
    ItemPreGame_AddBomb = 3,
    ItemPreGame_UnlockLevel = 4,
    ItemInGame_Hammer = 5,
    ItemInGame_Rainbow = 6,
    ItemInGame_Exchange = 7,
    ItemInGame_Resort = 8,
    ItemInGame_TimeStoper = 9,
    ItemInGame_ChocoStoper = 10,
    ItemAfterGame_PlusStep = 11,
    ItemAfterGame_PlusBombTime = 12,
    ItemAfterGame_PlusBombTimeAndStep = 13,
    Item_Hearts = 14,
    Item_AddOneHeart = 15,
    Item_Challenge = 16,
    Item_PetPosition1 = 17,
    Item_PetPosition2 = 18,
}
