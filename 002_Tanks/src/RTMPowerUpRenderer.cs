/*
 * One power-up button in battle. RTMModel.powerUps holds every such renderer, and several setters
 * here change all of them at once. Set binds the user item and its config. Repair and Stats
 * power-ups are used at once, or in a multiplayer send they wait up to 3 time units for an answer.
 * Targeted types enter an activation-wait mode that disables the other buttons until the model's
 * callback reports the outcome. Used starts the cooldown, decrements the count and reports the
 * use. The block overlay shows while waiting, blocked, inactive or cooling down.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

public class RTMPowerUpRenderer : MonoBehaviour {
    public UISprite cooldown;
    public UILabel countLabel;
    public UISprite icon;
    public GameObject multi;
    public GameObject block;
    public GameObject activationWait;

    UserItem currPowerUp;
    Tanks.PowerUp currPowerUpConfig;
    bool _working = false;
    bool _waitAnswer = false;
    bool _waitActivation = false;
    bool _isActive;
    bool _blocked = false;
    double endCoolDownTime;
    private UIWidget thisW;
    private bool cancelUse;

    public UserItem GetCurrentPowerUp() {
        return currPowerUp;
    }

    public Tanks.PowerUp GetCurrentPowerUpConfig() {
        return currPowerUpConfig;
    }
    public bool waitAnswer {
        get { return _waitAnswer; }
        set { _waitAnswer = value; BlockShow(); }
    }

    bool blocked {
        get { return _blocked; }
        set { _blocked = value; BlockShow(); }
    }

    void BlockShow() {
        block.gameObject.SetActive(_waitAnswer || _blocked || !_isActive || _working);
    }

    public bool working {
        get { return _working; }
        set {
            _working = value;
            if (_working) {
                if (currPowerUp != null) {
                    // Cooldown end is measured from now; Update reads it to fill the sprite and
                    // clear working once it passes.
                    endCoolDownTime = Heap.GetTime() + currPowerUpConfig.cooldown;
                }
                cooldown.gameObject.SetActive(true);
            } else {
                cooldown.gameObject.SetActive(false);
            }

            BlockShow();
        }
    }

    public bool waitActivation {
        get { return _waitActivation; }
        set {
            // Entering activation wait deactivates every button, this one included, and then
            // re-activates only this one. Leaving it cancels the model's pending activation and
            // re-activates all buttons.
            if (value == true) {
                foreach (var item in RTMModel.powerUps) {
                    item.isActive = false;
                }
                isActive = true;
            } else {
                RTMModel.DisableActivationPowerUp();
                foreach (var item in RTMModel.powerUps) {
                    item.isActive = true;
                }
            }
            _waitActivation = value;
            activationWait.SetActive(value);
        }
    }

    public bool isActive {
        get { return _isActive; }
        set { _isActive = value; BlockShow(); }
    }

    void Awake() {
        thisW = GetComponent<UIWidget>();
        working = false;
        waitActivation = false;
        isActive = true;
        waitAnswer = false;
        blocked = false;
        cancelUse = false;
    }

    void Update() {
        if (working) {
            double ct = endCoolDownTime - Heap.GetTime();
            // The fill grows from 0 to 1 as the cooldown passes: with a cooldown of 30 and 12
            // left, p is 0.6.
            double p = 1 - (ct / currPowerUpConfig.cooldown);
            cooldown.fillAmount = (float)p;
            if (Heap.GetTime() > endCoolDownTime) {
                working = false;
            }
        }
    }

    public void Set(UserItem userPowerUp) {
        currPowerUp = userPowerUp;
        var customID = ItemService.Instance.GetItemCustomIdByUserItem(userPowerUp);
        currPowerUpConfig = Query.instance.GetPowerUp(customID);
        countLabel.text = userPowerUp.amount + "";
        icon.spriteName = currPowerUpConfig.GetIcon();
        multi.SetActive(currPowerUpConfig.activation == Tanks.PowerUpActivation.All);
    }

    void OnClick() {
        // Clicks are ignored while cooling down, when none are left, or while inactive, awaiting
        // an answer or briefly blocked.
        if (working || currPowerUp.amount == 0 || !isActive || waitAnswer || blocked)
            return;
        Debug.Log("power up use click");
        bool used = false;
        switch (currPowerUpConfig.type) {
            case Tanks.PowerUpType.Repair:
            case Tanks.PowerUpType.Stats:
                if (currPowerUpConfig.activation == Tanks.PowerUpActivation.All) {
                    used = RTMModel.UsePowerUp(currPowerUp, currPowerUpConfig, MultiRepairCallback);
                } else {
                    used = RTMModel.UsePowerUp(currPowerUp, currPowerUpConfig, RepairCallback);
                }
                if (used) {
                    // In a multiplayer send, the use is only counted after WaitAnswer sees the
                    // answer arrive or RepairCallback confirms it.
                    if (Heap.isMultiAndNeedSend()) {
                        waitAnswer = true;
                        StartCoroutine(WaitAnswer());
                    } else {
                        Used();
                    }
                }
                break;
            case Tanks.PowerUpType.Exploring:
            case Tanks.PowerUpType.Airstrike:
            case Tanks.PowerUpType.Artillery:
            case Tanks.PowerUpType.MineField:
                // A second click on the armed button cancels the pending activation.
                if (!waitActivation) {
                    used = RTMModel.UsePowerUp(currPowerUp, currPowerUpConfig, (activate) => {
                        if (activate) {
                            Used();
                        }
                        waitActivation = false;
                    });
                    if (used) {
                        waitActivation = true;
                    }
                } else {
                    waitActivation = false;
                }
                break;
            default:
                break;
        }

        if (used) {
            StartCoroutine(PostUseBlock());
        }
    }

    void Used() {
        // working must be set first, because the call to UsePowerUp passes the endCoolDownTime
        // that this setter computes.
        working = true;
        currPowerUp.amount--;
        countLabel.text = currPowerUp.amount + "";
        Heap.currentResultUser.UsePowerUp(Query.instance.CurrentUser.id, currPowerUpConfig.id, endCoolDownTime);
        ItemService.Instance.UseItem(Query.instance.CurrentUser, currPowerUp, null, (a, b) => {
        }, (result) => { Debug.Log("error use powerUp :" + result.ErrorKey); });
        NetworkMenu.SendOthersResult(false);
    }

    /// <summary>
    /// Success only clears waitAnswer, which lets WaitAnswer call Used. On failure the flag stays
    /// set until the timeout, so nothing is used.
    /// </summary>
    void MultiRepairCallback(bool used) {
        if (used) {
            waitAnswer = false;
        }
    }

    /// <summary>
    /// This only acts while an answer is awaited. Success uses the power-up here, and working then
    /// stops WaitAnswer from repeating it. Failure sets cancelUse so the coroutine skips the use.
    /// </summary>
    void RepairCallback(bool used) {
        if (waitAnswer) {
            if (used) {
                Used();
            } else {
                cancelUse = true;
            }
            waitAnswer = false;
        }
    }

    IEnumerator WaitAnswer() {
        double nextWaitAnswerTime = Heap.GetTime() + 3;
        // Waits until Heap.GetTime advances by 3 or waitAnswer is cleared by a callback.
        while (Heap.GetTime() < nextWaitAnswerTime && waitAnswer) {
            yield return null;
        }
        // Used runs only if the answer came, the power-up is not already cooling down, and the use
        // was not cancelled; a timeout leaves it unused.
        if (!waitAnswer && !working && !cancelUse) {
            Used();
        }
        cancelUse = false;
        waitAnswer = false;
    }

    IEnumerator PostUseBlock() {
        // For half a second after a use, every button is blocked, except when the used power-up is
        // Exploring; then all are unblocked.
        foreach (RTMPowerUpRenderer pu in RTMModel.powerUps) {
            if (currPowerUpConfig.type != Tanks.PowerUpType.Exploring) {
                pu.blocked = true;
            }
        }
        yield return new WaitForSeconds(0.5f);
        foreach (RTMPowerUpRenderer pu in RTMModel.powerUps) {
            pu.blocked = false;
        }
    }

    void RetrySendPowerUp() {
        // Choosing YES calls UseItem again, and its (a, b) callback reopens this dialog. Choosing
        // NO disconnects.
        DialogScreen.Show(Localization.Get("INTERNET_CONNECTION_LOST"), Localization.Get("ACTION"), () => {
            ItemService.Instance.UseItem(Query.instance.CurrentUser, currPowerUp, null, (a, b) => {
                RetrySendPowerUp();
            }, null);
        }, () => {
            Query.instance.Disconnected("ERRNET");
        }, Localization.Get("YES"), Localization.Get("NO"));
    }

    public void OnReconnectUpdate(double expireTime) {
        // Setting working first computes a cooldown from now, so the expiry time is assigned after
        // it to replace that value.
        working = true;
        endCoolDownTime = expireTime;
    }
}
