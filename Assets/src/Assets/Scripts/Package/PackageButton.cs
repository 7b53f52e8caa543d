/*
 * A pooled package button. An index inside the package table shows that package's artwork, lock
 * state, clear mark and a progress bar. An index past the table shows a "Coming Soon" placeholder
 * with the progress info hidden.
 */
using UnityEngine;
using TMPro;
using Data;

public class PackageButton : BMRecycler {

    [SerializeField] tk2dSprite background;
    [SerializeField] tk2dTextMesh packageName;
    [SerializeField] tk2dTextMesh progressText;
    [SerializeField] SlicedProgressBar progressBar;
    [SerializeField] GameObject clearMark;
    [SerializeField] GameObject progressInfo;
    [SerializeField] GameObject packageLock;

    int packageIdx;
    private System.Action<int> OnClickEvent;

    public void Init(int packageIndex, System.Action<int> onClickCallback)
    {
        packageIdx = packageIndex;
        int cnt = DataContainer<Data.Root>.Data.packageTables.Length;
        // Only this branch stores the click callback. The placeholder branch leaves OnClickEvent
        // unchanged.
        if (packageIdx < cnt)
        {
            progressInfo.SetActive(true);
            // The name sits higher when progress info is shown and is centred (y 0) for the
            // placeholder.
            packageName.transform.localPosition = new Vector3(0f, 0.8f, -1.1f);
            Package pack = DataContainer<Data.Root>.Data.packageTables[packageIdx];
            // The sprite name comes from the package name, for example "package_" followed by that
            // name.
            background.spriteName = string.Format("package_{0}", pack.name);
            if(PlayDataHandler.Instance.IsPackOpened(packageIdx))
            {
                packageLock.SetActive(false);
            }
            else
            {
                packageLock.SetActive(true);
            }
            packageName.text = pack.name;
            
            int lvCount = pack.levels.Length;
            int clearCnt = 0;


            // Progress counts consecutive cleared levels from the start and stops at the first
            // uncleared one. Records clear, clear, no, clear therefore show "2/4" and a 0.5 bar.
            for (int i = 0; i < lvCount; ++i)
            {
                if (pack.levels[i].record.isClear)
                {
                    clearCnt++;
                }
                else
                {
                    break;
                }
            }
            progressText.text = string.Format("{0}/{1}", clearCnt, lvCount);
            float progressRate = (float)clearCnt / (float)lvCount;
            progressBar.Set(progressRate);

            // The clear mark follows the package's own IsClear, not the consecutive count above.
            bool isPackCleared = pack.IsClear;
            if (isPackCleared)
            {
                clearMark.SetActive(true);
            }
            else
            {
                clearMark.SetActive(false);
            }

            OnClickEvent = onClickCallback;
        }
        else
        {
            progressInfo.SetActive(false);
            packageName.transform.localPosition = new Vector3(0f, 0f, -1.1f);
            background.spriteName = "img_comingsoon";
            packageName.text = "Coming Soon";
        }
        
    }

    private void OnClickPackageButton()
    {
        if(OnClickEvent != null)
        {
            OnClickEvent(packageIdx);
        }
    }
}
