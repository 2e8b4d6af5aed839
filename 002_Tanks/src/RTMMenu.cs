/*
 * Pause menu popup for a battle. Show builds it from the resource path, cancels any pending
 * power-up activation, wires SetData as its init and pauses the game. Restart, the main-menu exit
 * and Return all unpause before leaving. Sound and music toggles flip the global flags and show
 * the state as full or half alpha.
 */
using Tanks;
using UnityEngine;

public class RTMMenu : UIMenu {
    public UIGrid grid;
    public UIWidget soundButton;
    public UIWidget musicButton;
    public GameObject restartButton;

	public static RTMMenu Show() {
		GameObject go = UIMenu.Create<UIRoot, RTMMenu>(@"GUI/popups/RTM Menu");
        RTMModel.DisableActivationPowerUpWhenShowDialog();
        var menu = go.GetComponent<RTMMenu>();
        menu.Init(menu.SetData);
        GameControl.gameControl.PauseGame(true);

		return menu;
    }

    private void SetData() {
        bool active = false;
        // The restart button is always hidden here, and the grid is repositioned so the remaining
        // buttons close the gap.
        restartButton.SetActive(active);
        grid.Reposition();

        soundButton.alpha = SoundManager.SoundsEnabled ? 1f : 0.5f;
        musicButton.alpha = SoundManager.MusicEnabled ? 1f : 0.5f;
    }

    public void Restart(){
        DialogScreen.Show(Localization.Get("RESTART_CONFIRM"), Localization.Get("ACTION"), ()=>{
            GameControl.gameControl.PauseGame(false);
            RTMModel.Clean();
            ScenesLoader.instance.Restart();
        });
    }

    public void MainMenu() {
        DialogScreen.Show(Localization.Get("EXIT_CONFIRM"), Localization.Get("ACTION"), ReturnToMainScreen);
    }

    /// <summary>
    /// Before leaving, this records the match as a loss and runs the end-game check, then switches
    /// the game status off and sets the state to Idle.
    /// </summary>
    private void ReturnToMainScreen() {
        RTMScreen.instance.BlockUITap(false);
        GameControl.gameControl.PauseGame(false);
        RTMModel.gameEndStatus = GameEndStatus.Lose;
        RTMModel.CheckEndGame(false);
        RTMModel.switchGameStatus(false);
        GameObject.Destroy(this.gameObject);
        GameControl.gameState = _GameState.Idle;
        Heap.ReturnToMainScreen();
    }

    public void Return() {
        RTMScreen.instance.BlockUITap(false);
        GameControl.gameControl.PauseGame(false);
        Destroy(this.gameObject);
    }

    public void ToggleSound() {
        SoundManager.SoundsEnabled = !SoundManager.SoundsEnabled;
        AudioManager.audioManager.ApplySoundVolume();
        soundButton.alpha = SoundManager.SoundsEnabled ? 1f : 0.5f;
    }

    public void ToggleMusic() {
        SoundManager.MusicEnabled = !SoundManager.MusicEnabled;
        musicButton.alpha = SoundManager.MusicEnabled ? 1f : 0.5f;
    }

    void Update() {
        // Escape acts as the Return button.
        if (Input.GetKeyUp(KeyCode.Escape)) {
            Return();
        }
    }
}
