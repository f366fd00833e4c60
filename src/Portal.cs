/*
 * Holds a portal's source and target positions, a flag and two status booleans.
 */
using UnityEngine;

public class Portal
{
    public Position from;
    public Position to;
    public int flag;
    public bool bStoped;
    public bool bProcessed;    
    /// <summary>
    /// 初始化,是非法的传送门
    /// </summary>
    public Portal()
    {
        from.MakeItUnAvailable();
        to.MakeItUnAvailable();
    }
    /// <summary>
    /// 传送门的浅拷贝构造函数
    /// </summary>
    /// <param name="p">需要拷贝的传送门</param>
    public Portal(Portal p)
    {
        from = p.from;
        to = p.to;
        // The copy leaves bStoped and bProcessed at their default false rather than copying them.
        flag = p.flag;
    }
}
