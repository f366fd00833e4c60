/*
 * A grid coordinate pair that can pack into one int as y*10+x, with a sentinel value meaning "no
 * position".
 */
using Kii;
using UnityEngine;

public struct Position
{
	public int x;

	public int y;

	public static Position UnAvailablePos = new Position(-99999, -99999);

	public Position(int xPos, int yPos)
	{
		this.x = xPos;
		this.y = yPos;
	}

	public void Set(int xPos, int yPos)
	{
		this.x = xPos;
		this.y = yPos;
	}

	/// <summary>
	/// For example, x=3 and y=5 give 53; FromInt recovers x only when it is in the range 0–9.
	/// </summary>
	public int ToInt()
	{
		return this.y * 10 + this.x;
	}

	public static int ToInt(int xPos, int yPos)
	{
		return yPos * 10 + xPos;
	}

	/// <summary>
	/// Reverses ToInt: 53 gives x 3 and y 5.
	/// </summary>
	public void FromInt(int val)
	{
		this.x = val % 10;
		this.y = val / 10;
	}

	public static Position CreatePosition(int val)
	{
		return new Position(val % 10, val / 10);
	}

	public bool Equals(Position p)
	{
		return this.x == p.x && this.y == p.y;
	}

	/// <summary>
	/// Only x is compared with the sentinel, and MakeItUnAvailable likewise changes only x.
	/// </summary>
	public bool IsAvailable()
	{
		return this.x > -99999;
	}

	public void MakeItUnAvailable()
	{
		this.x = -99999;
	}

	/// <summary>
	/// The result is not square-rooted: (0,0) and (3,4) give 25.
	/// </summary>
	public static int GetSquaredDistance(Position p1, Position p2)
	{
		return (p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y);
	}
}
