using UnityEngine;

public class TitleAnimActor : MonoBehaviour
{
	public ChefBuilder    m_ChefBuilder;
	public FriendBuilder  m_FriendBuilder;

	/// <summary>
	/// Builds the local player's chef through ChefBuilder, or anyone else (or nobody, when pUser is
	/// null) through FriendBuilder; the builder not in use is disabled so only one character
	/// appears.
	/// </summary>
	public void SetupForZUser( zUser pUser )
	{
		if ( pUser == zCurrentUser.instance ) {
			if ( m_ChefBuilder != null ) {
				m_ChefBuilder.enabled = true;
				m_ChefBuilder.BuildChef( true );
			}

			if ( m_FriendBuilder != null ) {
				m_FriendBuilder.enabled = false;
			}
		} else {
			if ( m_FriendBuilder != null ) {
				// Cleared before enabling so FriendBuilder waits for the Actor built below instead
				// of building on its own.
				m_FriendBuilder.m_BuildImmediately = false;
				m_FriendBuilder.enabled = true;

				if ( pUser != null ) {
					// This is kind of convoluted. Basically, we are creating the
					// UserHead so we can retrieve the HeadBase from this script, and
					// then we can use that and the BasePool to determine the best
					// fit for what sort of Body we need to build.
					GameObject heads_built = Prefabber.Build( Game.Get.m_PFBaseHead, transform, true, false );
					// Assumes the built head prefab holds a UserHead somewhere in its children; if
					// it does not, setup throws.
					UserHead pHead = heads_built.GetComponentInChildren<UserHead>();
					pHead.setup( pUser );

					// Pull out HeadBase.
					HeadBase headbase = pHead.m_HeadBase;

					// Use HeadBase for Body.
					GameObject body_prefab = Game.Get.bodyPool.GetPrefabToMatchHead( headbase );
					// The body is parented under FriendBuilder, while the temporary head is
					// parented under this actor.
					GameObject bodies_built = Prefabber.Build( body_prefab, m_FriendBuilder.gameObject.transform, false, false );

					// Grab the BodyBase, but also the Actor, which is a component on the same GameObject.
					BodyBase    body = bodies_built.GetComponent<BodyBase>();
					Actor       actor = body.GetComponent<Actor>();

					// Build the Body and Head, which will manually attach it to the chain.
					body.Anchor( m_FriendBuilder.gameObject.transform );
					actor.AttachHead( headbase, true ); // Force it, since we've already gone through the attach step above.

					// Have the FriendBuilder use the Actor to build the Friend in the scene.
					m_FriendBuilder.BuildFriend( actor );
				} else {
					// With no user, FriendBuilder is still asked to build, with a null Actor.
					m_FriendBuilder.BuildFriend( null );
				}                
			}

			if ( m_ChefBuilder != null ) {
				m_ChefBuilder.enabled = false;
			}
		}
	}
}
