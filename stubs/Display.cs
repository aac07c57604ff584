// Stand-in for the game's 2D display layer: nodes that keep what is set on them; nothing is drawn.
using System.Collections.Generic;

public class FNode
{
    public FContainer container;

    /// <summary>Moves this node to the end of its container, in front of the others.</summary>
    public void MoveToFront()
    {
        container.nodes.Remove(this);
        container.nodes.Add(this);
    }
}

public class FContainer : FNode
{
    public readonly List<FNode> nodes = new();

    public void AddChild(FNode node)
    {
        node.container?.nodes.Remove(node);
        nodes.Add(node);
        node.container = this;
    }
}

public class FLabel : FNode
{
    public string text;
    public float anchorX, anchorY, scale = 1, x, y;

    public FLabel(string fontName, string text) => this.text = text;

    public void SetPosition(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}

public static class Futile
{
    public static readonly FContainer stage = new();
}
