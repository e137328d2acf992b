/*
 * Links a NorvefenGame to the single _NorvefenUged_ component on a GameObject named
 * "@norvefengamekernel". The constructor finds that object or creates it, then registers the game,
 * and Dispose unregisters the game.
 */
using UnityEngine;
internal class _uwpGameEventDispatcher_
{
    private _NorvefenUged_ norvefenuged;
    private NorvefenGame game;
    public _uwpGameEventDispatcher_(NorvefenGame game)
    {
        // The type lock stops two constructors running at once from each creating their own kernel
        // object.
        lock (typeof(_NorvefenUged_))
        {
            GameObject ob = GameObject.Find("@norvefengamekernel");
            if (ob == null)
            {
                norvefenuged = new GameObject("@norvefengamekernel").AddComponent<_NorvefenUged_>();
                norvefenuged.SetNorvefenGame(game);
            }
            else
            {
                norvefenuged = (_NorvefenUged_)ob.GetComponent(typeof(_NorvefenUged_));
                norvefenuged.SetNorvefenGame(game);
            }
            this.game = game;
        }
       
    }

    public void Dispose()
    {
        if (norvefenuged != null)
        {

            norvefenuged.ResetNorvefenGame(game);
        }
    }
}
