/*
 * Static helpers that message every scene object by method name, spawn a prefab at a 2D point, and
 * create an object that shows a sprite.
 */
using UnityEngine;

namespace Tools
{
    public static class GameObjectUtilities
    {
        /// <summary>
        /// Sends a message to all gameObjects having a certain method, to be used in the Editor only.
        /// </summary>
        public static void BroadcastAll(string methodName, object parameter = null)
        {
            var objects = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));
            foreach (var go in objects)
            {
                // Only root objects broadcast, because BroadcastMessage reaches every descendant;
                // this way each object gets the message once.
                if (go && go.transform.parent == null)
                {
                    go.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public static GameObject InstantiateEffect(GameObject prefab, Vector2 position)
        {
            var effect = GameObject.Instantiate(prefab);
            // The Vector2 becomes a Vector3 with z set to 0.
            effect.transform.position = position;
            return effect;
        }

        public static GameObject CreateObjectForSprite(string name, Sprite sprite)
        {
            GameObject newGO = null;
            // A null sprite creates nothing, and the method returns null.
            if (sprite != null)
            {
                newGO = new GameObject(name);
                var renderer = newGO.AddComponent<SpriteRenderer>();
                renderer.sprite = sprite;
            }
            return newGO;
        }
    }
}
