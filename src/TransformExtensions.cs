/*
 * Extension methods on Transform for clearing children, resetting the local pose, and finding
 * components either among direct children only or anywhere in the hierarchy below.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TransformExtensions
{
    public static void DestroyAllChildren( this Transform aThis, bool aWithUndo = false )
    {
        // Walking backwards from the last index keeps the remaining indices valid. Unparenting
        // first drops the child from childCount at once, even though Destroy only removes the
        // object at the end of the frame.
        for( int i = aThis.childCount - 1; i >= 0; --i )
        {
            Transform t = aThis.GetChild( i );
            t.SetParent( null );

            // Destroy may only be used in play mode; in the editor the object is removed
            // immediately instead.
            if( Application.isPlaying )
            {
                GameObject.Destroy( t.gameObject );
            }
            else
            {
                GameObject.DestroyImmediate( t.gameObject );
            }
        }
    }

    public static void ResetLocal( this Transform aThis )
    {
        aThis.localPosition = Vector3.zero;
        aThis.localRotation = Quaternion.identity;
        aThis.localScale    = Vector3.one;
    }

    public static T GetComponentInImmediateChildren<T>( this Transform aThis ) where T : class
    {
        T result = null;

        // The loop body is empty. The increment clause fetches T from child i and advances i, and
        // the condition stops at the first non-null result. With no children it returns null.
        for( int i = 0, max = aThis.childCount; i < max && result == null; result = aThis.GetChild( i ).GetComponent<T>(), ++i ) ;

        return result;
    }

    public static T[] GetComponentsInImmediateChildren<T>( this Transform aThis ) where T : class
    {
        List<T> components = new List<T>();

        for( int i = 0, max = aThis.childCount; i < max; ++i )
        {
            T comp = aThis.GetChild( i ).GetComponent<T>();
            // Children without T are skipped, so the array can be shorter than childCount and is
            // empty when none match.
            if( comp != null )
            {
                components.Add( comp );
            }
        }

        return components.ToArray();
    }

    // Returns the first available component.
    public static T GetComponentInChildren<T>( this Transform aThis, bool includeInactive ) where T : class
    {
        T retComponent = null;

        // Unity's GetComponentsInChildren also checks this transform itself and, with true,
        // inactive objects, so element 0 may be on aThis.
        T[] components = aThis.GetComponentsInChildren<T>( true );

        if( components.Length > 0 )
        {
            retComponent = components[ 0 ];
        }

        return retComponent;
    }
}
