using UnityEngine;
using UnityEngine.UI;

namespace QualeVo.RHCP.Demo
{
    /// <summary>
    /// Small in-game controls cheat-sheet for the demo Kit: a panel toggled by a small
    /// always-visible "?" button. While open it acquires input locks —
    /// <see cref="RHCP_InputChannel.Flight"/> and <see cref="RHCP_InputChannel.Camera"/> — and
    /// releases them on close. <para/>
    /// It also listens to an optional backdrop button (click outside the image to dismiss) and a
    /// close button. First-run auto-show is stored in <see cref="PlayerPrefs"/>: the panel shows
    /// on start until it has been closed once.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Demo/Controls Panel")]
    public sealed class RHCP_ControlsPanel : MonoBehaviour
    {
        const string KeyShown = "RHCP_ControlsShown";

        [Header("Targets")]
        [Tooltip("Content root toggled on/off (dim backdrop + cheat-sheet image + close button). Hidden by default.")]
        [SerializeField] GameObject panelRoot;

        [Tooltip("Input manager whose Flight + Camera locks are acquired while the panel is open. Optional — if unset the panel still toggles, it just won't freeze flight or free the cursor.")]
        [SerializeField] RHCP_InputManager input;

        [Header("Buttons")]
        [Tooltip("Small, always-visible button that toggles the panel (the \"?\").")]
        [SerializeField] Button toggleButton;

        [Tooltip("Button that closes the panel (the ✕).")]
        [SerializeField] Button closeButton;

        [Tooltip("Optional — full-screen backdrop button that also closes the panel when clicked outside the image.")]
        [SerializeField] Button backdropButton;

        [Header("Behaviour")]
        [Tooltip("Show the panel automatically the first time the demo runs, until it is dismissed once. Stored in PlayerPrefs.")]
        [SerializeField] bool autoShowFirstRun = true;

        RHCP_InputLockToken lockToken;
        RHCP_InputLockToken cameraLockToken;
        bool isOpen;

        void Start()
        {
            if (toggleButton != null) toggleButton.onClick.AddListener(Toggle);
            if (closeButton != null) closeButton.onClick.AddListener(Close);
            if (backdropButton != null) backdropButton.onClick.AddListener(Close);

            // First-run auto-show: shown on start until the panel has been closed once.
            bool firstRunShow = autoShowFirstRun && PlayerPrefs.GetInt(KeyShown, 0) == 0;
            // Runs after listeners are attached; a closed start also releases nothing and writes
            // the shown flag.
            SetOpen(firstRunShow);
        }

        public void Toggle() => SetOpen(!isOpen);
        public void Open() => SetOpen(true);
        public void Close() => SetOpen(false);

        void SetOpen(bool open)
        {
            isOpen = open;
            if (panelRoot != null) panelRoot.SetActive(open);
            if (open)
            {
                // Freeze flight + camera input while the panel is open; no-op if already held.
                if (input != null && lockToken == null) lockToken = input.AcquireLock(this, RHCP_InputChannel.Flight);
                if (input != null && cameraLockToken == null) cameraLockToken = input.AcquireLock(this, RHCP_InputChannel.Camera);
            }
            else
            {
                // Each token is cleared after release so a second Close cannot release it twice.
                if (input != null && lockToken != null) { input.ReleaseLock(lockToken); lockToken = null; }
                if (input != null && cameraLockToken != null) { input.ReleaseLock(cameraLockToken); cameraLockToken = null; }
                // Any close, including the one at start when auto-show is off, marks the sheet as
                // seen.
                PlayerPrefs.SetInt(KeyShown, 1);
            }
        }
    }
}
