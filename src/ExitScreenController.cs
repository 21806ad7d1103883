/*
 * Screen whose exit button handler quits the running application.
 */
using UnityEngine;

public class ExitScreenController : CWScreen
{
    public void onExitButton()
    {
        Application.Quit();
    }
}
