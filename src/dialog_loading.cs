/*
 * Fills a progress bar while a scene loads additively, then opens the main HUD dialog.
 * populateDialog must set the scene name before the opening transition completes, because the
 * coroutine started then reads that name. The dialog registers itself as a static singleton when
 * initialised and clears it when destroyed.
 */
using UnityEngine;
using System.Collections;

public class dialog_loading : UIDialog 
{
    #region Variables
    private string sceneToLoadName;
    private bool sceneIsLoading = false;
    private AsyncOperation loadingOperation;

    public UIProgressBar progressBar;

    public static dialog_loading singleton;
    #endregion

    #region Functions
    public override void initDialog()
    {
        singleton = this;
        //structure
        myDialogType = BFWUIManager.uiDialogs.loadingDialog;
        constantStackEntry = 99;

        //startup system
        base.initDialog();
    }

    void OnDestroy () 
    {
        singleton = null;    
    }
    
    public override void transitionInCompleted()
    {
        //Nice-to-have functionality. Triggered when dialog opens, use to call fading in/setting up objects with more complex timing.
        base.transitionInCompleted();

        StartCoroutine(processLoadingCoroutine());
    }

    public void populateDialog(string sceneName)
    {
        sceneToLoadName = sceneName;
        progressBar.value = 0f;
    }

    IEnumerator processLoadingCoroutine()
    {
        yield return new WaitForSeconds(0.25f);
        AsyncOperation loading = Application.LoadLevelAdditiveAsync(sceneToLoadName);
        // With activation held back, Unity's load progress stops at 0.9. The loop waits for that
        // value, then lets the scene activate.
        loading.allowSceneActivation = false;
        while (loading.progress < 0.9f)
        {
            progressBar.value = loading.progress;
            yield return new WaitForEndOfFrame();
        }
        loading.allowSceneActivation = true;
        // After activation is allowed, the bar moves on its own from about 0.9 to 1 in 0.01 steps
        // every 0.01 s. That is about 10 steps, and they do not follow the real activation.
        float delay = 0.01f;
        float progress = loading.progress;
        while (progress < 1f)
        {
            progress += delay;
            progressBar.value = progress;
            yield return new WaitForSeconds(delay);
        }
        yield return new WaitForSeconds(0.5f);

        // The half-second pause above keeps the full bar visible before the HUD replaces this
        // dialog.
        BFWUIManager.singleton.transitionToDialog( BFWUIManager.uiDialogs.mainHudDialog, false);
    }
    #endregion
}
