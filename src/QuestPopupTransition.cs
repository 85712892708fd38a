/*
 * A PopupTransition marked with the show, hide and display event interfaces, adding no members.
 */
using UnityEngine;

public class QuestPopupTransition : PopupTransition, IShowEvent, IHideEvent, IDisplayEvent
{
}
