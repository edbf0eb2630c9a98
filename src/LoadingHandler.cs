/*
 * On start, shows the device activity indicator and resets the progress image. It then waits for
 * consent, polling every 0.1 s: GDPR agreement in the EU, or terms agreement in KR otherwise.
 * After that it loads the "play" scene asynchronously, copying the load progress into the image
 * fill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingHandler : MonoBehaviour
{
    [SerializeField]
    private Image progress;

    private void Awake()
    {
    }

    void Start()
    {
        this.progress.fillAmount = 0;
        Handheld.StartActivityIndicator();
        StartCoroutine(CoLoading());
    }


    IEnumerator CoLoading()
    {
        if(GDPR.IsEU)
        {
            if(!GDPR.IsGDPRAgreed)
                GDPR.Show(null);

            while (!GDPR.IsGDPRAgreed)
                yield return new WaitForSeconds(0.1f);
        }
        else if (TERMS.IsKR())
        {
            if (!TERMS.IsTermsAgree())
                TERMS.ShowTerms();

            while (!TERMS.IsTermsAgree())
                yield return new WaitForSeconds(0.1f);
        }

        var operation = SceneManager.LoadSceneAsync("play");

        while (!operation.isDone)
        {
            // Unity reports load progress up to 0.9 until the scene activates, and the loop ends
            // on isDone, so the bar may stop short of full.
            this.progress.fillAmount = operation.progress;
            yield return new WaitForEndOfFrame();
        }
    }
}
