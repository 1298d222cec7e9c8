/*
 * Debug panel for special events. A toggle flips the event manager's dummyForceEvents flag, and
 * two buttons clear saved event progress. Two labels show the flag and the available event ids,
 * and they are refreshed on enable and after each toggle.
 */
using UnityEngine;
using UnityEngine.UI;

using FendaDex;
using Valroren.SpecialEvents;

public class SpecialEventQATools : MonoBehaviour
{
	public Text activeEventLabel;
	
	public Text forceEventText;

	public void ToogleForceEvent()
	{
		TPSingleton<SpecialEventsManager>.Instance.dummyForceEvents = !TPSingleton<SpecialEventsManager>.Instance.dummyForceEvents;
		UpdateActiveEventStatus();
	}

	public void ClearCurrentEventData()
	{
		ParallelProgressionPersistence.ClearEventData();
	}

	public void ClearAllEventData()
	{
		ParallelProgressionPersistence.ClearAllAvailableEventsData();
	}	

	private void UpdateActiveEventStatus()
	{
		forceEventText.text = "Force events: " + TPSingleton<SpecialEventsManager>.Instance.dummyForceEvents;

		activeEventLabel.text = "Active: ";
		
		foreach (var availableEvent in TPSingleton<SpecialEventsManager>.Instance.GetAvailableEvents())
		{
			// Every id is followed by a comma, so ids a and b give "Active: a, b, ".
			activeEventLabel.text += availableEvent.id + ", ";
		}		
	}
	
    public void OnEnable()
    {
		UpdateActiveEventStatus();
    }
}
