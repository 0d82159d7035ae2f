/*
 * Holds the data object, prefab, anchored position and size of one item laid out in a container,
 * with its edges derived from the anchor.
 */
#region

using UnityEngine;

#endregion

/**
 * A structure that represents a rect in a container
 */
public class UIRect
{
    #region Properties

    public GameObject prefab { get; set; }
    public object o { get; set; }

    #endregion

    #region Instance variables

    public int index;
    public Vector2 anchor;
    public Vector2 position;
    public Vector2 size;

    #endregion

    public float height
    {
        get { return size.y; }
    }

    public float width
    {
        get { return size.x; }
    }

    /// <summary>
    /// With anchor.y at 1, as for the grid's top pivot, yMin is position.y and yMax is position.y +
    /// size.y.
    /// </summary>
    public float yMin
    {
        get { return position.y + (1.0f - anchor.y)*size.y; }
    }

    public float yMax
    {
        get { return position.y + anchor.y*size.y; }
    }

    public float xMin
    {
        get { return position.x + anchor.x*size.x; }
    }

    public float xMax
    {
        get { return position.x + (1.0f - anchor.x)*size.x; }
    }

    #region Constructors / Deconstructors

    public UIRect()
    {
    }

    public UIRect(object _o, GameObject _prefab, Vector2 _position, Vector2 _size)
    {
        o = _o;
        prefab = _prefab;
        position = _position;
        size = _size;
    }

    #endregion
}
