/*
 * Sends a show, hide, show-finished or hide-started call to every GameObject under a root
 * transform: the parent first, then each child depth-first in sibling order.
 * GetFunctorForInterface turns the interface type into a callback, and ExecuteEvents runs it on
 * each component that implements that interface.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public static class DisplayEvents
{
	public static void CallInChildren<T>( Transform root ) where T : IDisplayEvent
	{
		var functor = GetFunctorForInterface< T >();
		// Unsupported event types have already logged an error, so nothing is sent.
		if( functor == null ) return;

		CallInChildrenWithFunctor<T>( root, functor );
	}

	private static void CallInChildrenWithFunctor<T>( Transform target, ExecuteEvents.EventFunction<T> functor ) where T : IDisplayEvent
	{
		// Event data is null because none of the callbacks read it.
		ExecuteEvents.Execute( target.gameObject, null, functor );

		for( int i = 0; i < target.childCount; i++ )
		{
			Transform child = target.GetChild( i );
			CallInChildrenWithFunctor( child, functor );
		}
	}

	public static ExecuteEvents.EventFunction<T> GetFunctorForInterface< T >() where T : IDisplayEvent
	{
		var interfaceType = typeof( T );

		if( interfaceType == typeof( IShowEvent ) )
		{
			return ( reciever, eventData ) => ( (IShowEvent)reciever ).Show() ;
		}
		else if( interfaceType == typeof( IHideEvent ) )
		{
			return ( reciever, eventData ) => ( (IHideEvent)reciever ).Hide() ;
		}
		else if( interfaceType == typeof( IShowFinishedEvent ) )
		{
			return ( reciever, eventData ) => ( (IShowFinishedEvent)reciever ).ShowFinished() ;
		}
		else if( interfaceType == typeof( IHideStartedEvent ) )
		{
			return ( reciever, eventData ) => ( (IHideStartedEvent)reciever ).HideStarted() ;
		}

		Debug.LogErrorFormat( "Can't call display event of type {0}.", interfaceType.ToString() );
		return null;
	}
}
