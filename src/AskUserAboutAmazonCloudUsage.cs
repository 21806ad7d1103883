/*
 * Draws a centred modal warning window on every GUI pass. It shows how many calls the AmazonCloud
 * singleton has counted so far and offers "yes" and "no" buttons. Pressing "yes" asks that
 * singleton to raise its call allowance; the "no" button's block is empty.
 */
using UnityEngine;

public class AskUserAboutAmazonCloudUsage : MonoBehaviour {


    public AskUserAboutAmazonCloudUsage() {

    }
    public void OnGUI() {
        // The 240x250 window is centred with integer division: on a 1920x1080 screen it sits at
        // x=840, y=415.
        GUI.ModalWindow(0, new Rect((Screen.width-240)/2, (Screen.height-250)/2, 240, 250), DoMyWindow, "Amazon server usage warning");
    }
   
    // Make the contents of the window
    public void DoMyWindow(int windowID) {
        GUI.TextArea(new Rect(10, 20, 220, 210), "This warning came up to prevent infinite code loops to reach Amazon servers. So far "+ Singleton<AmazonCloud>.instance.amazonServerMaxCallCount +" calls sent towards Amazon. In case it happened shortly after game start or the previous occasion you saw this dialog, you should call Jordan.\nBy pressing 'yes' you allow the game to have another "+ 300 + " amazon calls.\n'No' results in closing of the game.");
        // GUI.Button returns true only on the GUI pass in which the click is released, so the
        // allowance is raised once per press.
        if (GUI.Button(new Rect(10, 230, 100, 20), "yes")){
            Singleton<AmazonCloud>.instance.IncreaseServerCallAllowance();
        }
        if (GUI.Button(new Rect(130, 230, 100, 20), "no"))
        {
        }
    }
}
