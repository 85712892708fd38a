/*
 * Runs server actions as coroutines on a persistent host object that is created on first use.
 * Actions registered in the shared dictionary are rebuilt so that their success response goes to
 * ProcessAndDispatchResponseToActions. That method forwards the response to the notifications
 * action when it contains a "notifications" key. Outside play mode, nothing runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WelriTra.Data;

namespace WelriTra {
    public class ActionManager : MonoBehaviour {
        public static Dictionary<string, IServerAction> GenericServerActions = new Dictionary<string, IServerAction> ();
        private static ActionManager _instance;
        /// <summary>
        /// Created and registered on first access, so the same action object is reused afterwards.
        /// </summary>
        public static IServerAction GetNotifications {
            get {
                if (!GenericServerActions.ContainsKey ("GetNotifications")) {
                    GenericServerActions.Add ("GetNotifications", new ActionGetNotifications ());
                }
                return GenericServerActions ["GetNotifications"];
            }
        }

        public static ActionManager Instance {
            get {
                if(_instance == null) {
                    var instanceGo = new GameObject("ActionManager");
                    GameObject.DontDestroyOnLoad(instanceGo);
                    _instance = instanceGo.AddComponent<ActionManager>();
                }
                return _instance;
            }
        }

        public static PlayerInfo PlayerInfo {
            get {
                return ServerConnection.PlayerInfo;
            }
        }

        public static void ExecuteAction(IServerAction action) {
            // Registration is checked by reference against the stored values. The rebuilt action
            // keeps the name, endpoint, parameters and error callback, but its success callback
            // becomes the dispatcher.
            if(GenericServerActions.ContainsValue(action)) {
                action = DecorateWithDispatcher(action);
            }
            StartCoroutineAlsoInEditor(ServerInteracter.ExecuteRequest(action));
        }

        public static void ProcessAndDispatchResponseToActions(Dictionary<string, object> jsonDict) {
            if (jsonDict.ContainsKey("notifications")) {
                // The whole response dictionary is passed on, not just the notifications entry.
                GetNotifications.SuccessCallback (jsonDict);
            }
        }

        static IServerAction DecorateWithDispatcher(IServerAction action) {
            return new ServerAction(action.ActionName, action.ApiEndpoint, action.Parameters,ProcessAndDispatchResponseToActions, action.ErrorCallback);
        }

        static void StartCoroutineAlsoInEditor(IEnumerator coroutine) {
            // Outside play mode the coroutine is dropped without running.
            if(Application.isPlaying) {
                Instance.StartCoroutine(coroutine);
            }
        }
    }
}
