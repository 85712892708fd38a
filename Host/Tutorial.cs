// The tutorial, as the scenes hold it: its manager with one sequence per TutorialSequence (kept
// across scenes), and in each scene the player that shows a sequence's steps over the interface.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra.Tutorial;
using static Host.Cards;
using static Host.Scenes;

namespace Host
{
	public static class Tutorial
	{
		/// <summary>
		/// The manager and its sequences, in their plainest form: each sequence is one step that
		/// darkens the screen and asks the player to tap.
		/// </summary>
		public static void NewTutorialManager()
		{
			var manager = new GameObject("Tutorial Manager");
			foreach (TutorialSequence sequence in Enum.GetValues(typeof(TutorialSequence)))
			{
				var step = new GameObject("Step").AddComponent<TutorialStep>();
				step.transform.SetParent(new GameObject(sequence.ToString()).transform, false);
				step.transform.parent.SetParent(manager.transform, false);
				Set(step, "_textKey", "tutorial_tap_to_continue");
				Set(step, "_showBackground", true);
				Set(step, "_interactable", true);
			}
			Set(manager.AddComponent<TutorialManager>(), "_referenceResolution", new Vector2(1080f, 1920f));
		}

		/// <summary>The scene's tutorial player, over the interface, and the buttons it lets through.</summary>
		public static TutorialPlayer NewTutorialPlayer(RectTransform canvas, params (ButtonName name, Selectable button)[] buttons)
		{
			var root = NewUI("Tutorial", canvas);
			var player = root.gameObject.AddComponent<TutorialPlayer>();
			var background = NewImage("Background", root).gameObject;
			Set(player, "_backgroundGroup", background.AddComponent<CanvasGroup>());
			background.AddComponent<TutorialEventIntercepter>();
			Set(player, "_specialBackgroundGroup", NewUI("Special Background", root).gameObject.AddComponent<CanvasGroup>());
			Set(player, "_specialBackgroundGroup2", NewUI("Special Background 2", root).gameObject.AddComponent<CanvasGroup>());
			Set(player, "_specialBackgroundGroup3", NewUI("Special Background 3", root).gameObject.AddComponent<CanvasGroup>());

			var characters = NewUI("Characters", root);
			Set(player, "_charactersRoot", characters);
			foreach (var character in new[] { "_obeySerious", "_obeySmile", "_damselSerious", "_damselSmile", "_damselSmileFlipped", "_damselSeriousFlipped", "_obeySeriousFlipped" })
				Set(player, character, NewImage(character.TrimStart('_'), characters));
			var bubble = NewUI("Speech Bubble", characters);
			Set(player, "_speechBubble", bubble);
			Set(player, "_speechBubbleText", NewText("Text", bubble));
			var square = NewUI("Square Speech Bubble", root);
			NewText("Text", square);
			Set(player, "_squareSpeechBubble", square);

			var finger = NewUI("Finger", root);
			var animator = finger.gameObject.AddComponent<Animator>();
			var hand = NewUI("Hand", finger).gameObject.AddComponent<TutorialFinger>();
			Set(hand, "_animator", animator);
			Set(hand, "_touchPos", NewUI("Touch", hand.transform));
			Set(player, "_finger", finger);
			Set(player, "_fingerAnimator", animator);
			var shadow = NewUI("Finger Shadow", root);
			shadow.gameObject.AddComponent<Tools.ScaleAnimation>();
			Set(player, "_fingerShadow", shadow);

			var references = canvas.gameObject.AddComponent<TutorialSceneReferences>();
			references.TutorialPlayer = player;
			references._references = buttons.Select(b => new ButtonReference { name = b.name, button = b.button }).ToArray();
			return player;
		}
	}
}
