/*
 * Pages through the helpImages array one image at a time, hiding the current one and showing its
 * neighbour, wrapping from last to first and from first to last.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpMenu : MonoBehaviour {
	private int index;
	
	public Image[] helpImages;
	

	public void ShowNextHelpImage() {
		helpImages[index].gameObject.SetActive(false);
		if (index == helpImages.Length - 1) {
			index = 0;
		} else {
			index++;
		}

		helpImages[index].gameObject.SetActive(true);
	}
	
	public void ShowLastHelpImage() {
		helpImages[index].gameObject.SetActive(false);
		if (index == 0) {
			index = helpImages.Length - 1;
		} else {
			index--;
		}

		helpImages[index].gameObject.SetActive(true);
	}
}
