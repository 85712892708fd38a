/*
 * Records one level attempt. On start it hooks the cannon's shot event to store each stroke angle
 * and hooks the game's win and loss events to publish the replay. It seeds the replay with the
 * team deck and the level id.
 */
using System.Linq;
using UnityEngine;

namespace WelriTra
{
    public class GameRecorder : MonoBehaviour
    {
        public static Data.Replay LastReplay { get; private set; }

        Data.Replay _replay;

        void Start()
        {
            // Without a loaded player collection nothing is recorded and _replay stays null.
            if (ServerConnection.PlayerCollection == null)
                return;

            _replay = new Data.Replay();
            var cannon = FindObjectOfType<Cannon>();
            if (cannon == null)
                return;

            cannon.ProjectileShot.AddListener(RecordStroke);
            var game = FindObjectOfType<Game>();
            game.LevelWon.AddListener(SaveReplay);
            game.LevelLost.AddListener(SaveReplay);

            _replay.Deck = ServerConnection.PlayerCollection.TeamCards.ToArray();
            _replay.levelId = Game.LevelToPlay.Id;
            Debug.LogFormat("Starting recording of level {0}.", _replay.levelId);
        }

        void RecordStroke(Projectile projectile, float angle)
        {
            _replay.StrokesAngles.Add(angle);
        }

        void SaveReplay()
        {
            // Winning and losing both end here, so LastReplay holds the latest finished attempt.
            LastReplay = _replay;
            print(_replay.SerializeToJson());

        }
    }
}
