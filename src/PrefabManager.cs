/*
 * Exposes cut-line prefabs through a static instance that each Awake overwrites.
 */
using UnityEngine;

public class PrefabManager : MonoBehaviour
{
    public static PrefabManager instance;

    public LineRenderer CutLinePrefabWhite;
    public LineRenderer CutLinePrefabBlack;

    private void Awake()
    {
        instance = this;
    }
}
