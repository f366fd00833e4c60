/// <summary>
/// Colour (kind) of a board block. The six basic colours are 1..6 (callers index
/// CustomConfig.CollectCountColor with value - 1); Special_H0..Special_Y5 and Jewel_R..Jewel_B are
/// checked as ranges, so each range must stay contiguous.
/// </summary>
public enum TBlockColor
{
    None = 0,
    Red = 1,
    Green = 2,
    Blue = 3,
    Yellow = 4,
    Purple = 5,
    Cyan = 6,
    NotInUse = 7,
    WenXiang = 8,
    Bee = 9,
    Gift1 = 10,
    Gift2 = 11,
    Special_H0 = 12,
    Special_Y5 = 13,
    Jewel_R = 14,
    Jewel_B = 15,
}
