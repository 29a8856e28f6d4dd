/// <summary>
/// Kind of a map node as MapArea compares it with LevelNode.NodeType by integer value: the values
/// follow LevelNode.LevelNodeType (LEVEL, GATE).
/// </summary>
public enum LevelType
{
    Node = 0,
    Gate = 1
}
