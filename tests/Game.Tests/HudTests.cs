/*
 * Drives the heads-up display, image pop-up, accept/cancel dialog and camera through stepped
 * engine frames and checks alphas, hidden flags, counts and positions. Each test starts the game,
 * to the main menu or to the town, and calls a manager singleton. It then advances a fixed number
 * of frames with Frames so that fades, tweens and shakes can run before the asserts. Frame counts
 * are the only timing here, so a slower tween would need larger counts.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HudTests
    {
        /// <summary>
        /// Advances the engine one step per iteration; a count of zero or less steps nothing.
        /// </summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.Step();
        }

        [Fact]
        public void FadingTheScreenOutHidesTheHudAndFadingInShowsItAgain()
        {
            TestGame.StartToMainMenu();
            HUDManager hud = GUIManager.Instance.HUDSPanel;
            // GUIManager's HUD panel and the HUDManager singleton are the same object, so later
            // tests use either reference.
            Assert.Same(HUDManager.Instance, hud);

            GUIManager.Instance.FadeOut();
            // Forty frames let the fade-out finish; asserting at once would catch the alphas
            // partway down.
            Frames(40);
            Assert.True(hud.IsHUDHidden());
            Assert.Equal(0f, hud.moneyGroup.alpha);
            Assert.Equal(0f, hud.BagInfo.alpha);

            GUIManager.Instance.FadeIn();
            // The fade-in is given 60 frames, and afterwards the attack group is back at full
            // alpha along with the money group.
            Frames(60);
            Assert.False(hud.IsHUDHidden());
            Assert.Equal(1f, hud.moneyGroup.alpha);
            Assert.Equal(1f, hud.attackGroup.alpha);
        }

        [Fact]
        public void AnImagePopUpHidesTheHudUntilItIsConfirmedAndThenGivesItBack()
        {
            TestGame.StartToMainMenu();
            HUDManager hud = HUDManager.Instance;
            ImageConfirmationPanel panel = GUIManager.Instance.imageConfirmationPanel;
            int confirmed = 0;
            // The callback is a static field, so it is set back to null at the end of the test to
            // stop it outliving this test's counter.
            ImageConfirmationPanel.OnImageConfirmed = () => confirmed++;

            GUIManager.Instance.ShowImageConfirmationPopUp(Resources.Load<Sprite>("GUI/Unlocked"), 1f);
            Frames(30);
            Assert.True(hud.IsHUDHidden());
            Assert.Equal(0f, hud.moneyGroup.alpha);
            // While the pop-up is up, other panels are blocked from opening as well as the HUD
            // being hidden.
            Assert.False(GUIManager.Instance.canOpenPanels);

            // A press before the confirm button shows does nothing.
            panel.OnAButtonPressed();
            Assert.Equal(0, confirmed);
            Assert.True(hud.IsHUDHidden());

            // After 40 more frames the confirm button is showing, so this press counts once and
            // the HUD returns within the next 20 frames.
            Frames(40);
            panel.OnAButtonPressed();
            Assert.Equal(1, confirmed);
            Frames(20);
            Assert.False(hud.IsHUDHidden());
            Assert.Equal(1f, hud.moneyGroup.alpha);
            ImageConfirmationPanel.OnImageConfirmed = null;
        }

        [Fact]
        public void AShopPanelKeepsOnlyTheMoneyAndAPartSwitchedOffStaysOffThroughShowAll()
        {
            TestGame.StartToMainMenu();
            HUDManager hud = HUDManager.Instance;

            hud.HideAllHUDSExceptMoney();
            hud.HideBagInfo();
            hud.HideAttack();
            Frames(20);
            Assert.True(hud.IsHUDHiddenExceptMoney());
            Assert.Equal(1f, hud.moneyGroup.alpha);
            Assert.Equal(0f, hud.consumableGroup.alpha);

            // ShowAll brings back the consumables but leaves bag info and attack at alpha 0,
            // because they were hidden through their own calls.
            hud.ShowAll();
            Frames(20);
            Assert.False(hud.IsHUDHiddenExceptMoney());
            Assert.Equal(1f, hud.consumableGroup.alpha);
            Assert.Equal(0f, hud.BagInfo.alpha);
            Assert.Equal(0f, hud.attackGroup.alpha);
            Assert.True(hud.IsAttackHUDHidden());

            hud.ShowBagInfo();
            // HideAttack(false) shows the attack group again, so both it and bag info reach alpha
            // 1.
            hud.HideAttack(false);
            Frames(20);
            Assert.Equal(1f, hud.BagInfo.alpha);
            Assert.Equal(1f, hud.attackGroup.alpha);
        }

        [Fact]
        public void FlyingItemsEndedAtOnceRunTheirCompletionAndAreCounted()
        {
            TestGame.StartToMainMenu();
            HUDManager hud = HUDManager.Instance;
            int landed = 0;
            // The first animation gets an explicit 0.4 duration and a false flag, and the second
            // uses the defaults; each completion adds one to landed.
            hud.PlayItemAnimation(null, Vector3.zero, new Vector3(100f, 0f), 0.4f, false).OnComplete(() => landed++);
            hud.PlayItemAnimation(null, Vector3.zero, new Vector3(0f, 100f)).OnComplete(() => landed++);
            Frames(5);
            Assert.Equal(2, hud.itemAnimationsParent.childCount);

            // Killing returns how many animations were stopped and runs their completions at once,
            // so landed is already 2.
            Assert.Equal(2, hud.KillAllItemAnimations());
            Assert.Equal(2, landed);
            Frames(20);
            // The flying objects are gone from the parent after 20 frames, and a second kill finds
            // nothing and returns 0.
            Assert.Equal(0, hud.itemAnimationsParent.childCount);
            Assert.Equal(0, hud.KillAllItemAnimations());
        }

        [Fact]
        public void GoldAddedToTheHeroCountsUpOnTheHud()
        {
            TestGame.PlayTown(1);
            HeroMerchant hero = HeroMerchant.Instance;
            // The gold stat's value is cast to float and then to int so it can be compared with
            // the label's whole-number text.
            int gold = (int)(float)hero.heroMerchantStats.gold.Value;
            Assert.Equal(gold.ToString(), HUDManager.Instance.textGold.text);

            hero.addGold(250);
            EngineLoop.Step();
            // One step after the hero gains 250 gold, the label still shows a value short of the
            // total, because it counts up over the following frames.
            Assert.NotEqual((gold + 250).ToString(), HUDManager.Instance.textGold.text);
            Frames(40);
            Assert.Equal((gold + 250).ToString(), HUDManager.Instance.textGold.text);
        }

        [Fact]
        public void TheCameraKeepsTheHeroInsideTheTownAreaAndAScriptedMoveDropsItsTarget()
        {
            TestGame.PlayTown(1);
            CameraManager camera = CameraManager.Instance;
            // A 1000 by 600 area starting at the origin is set and then applied; following null
            // makes the camera follow the hero.
            camera.townArea = new Rect(Vector2.zero, new Vector2(1000f, 600f));
            camera.SetTownArea();
            camera.SetFollowTarget(null);
            Assert.Same(HeroMerchant.Instance.gameObject, camera.followTarget);

            HeroMerchant.Instance.transform.position = new Vector3(5000f, 0f);
            Frames(120);
            // The view (480 wide) stays inside the area: its centre at most 500 - 240 to the right.
            Assert.InRange(camera.transform.position.x, 250f, 260f);

            // A scripted move clears the follow target, so the camera stops tracking the hero and
            // reaches the point within 60 frames, to 2 decimal places.
            camera.MoveTo(new Vector3(-100f, 50f), 0.5f);
            Assert.Null(camera.followTarget);
            Frames(60);
            Assert.Equal(-100f, camera.transform.position.x, 2);
            Assert.Equal(50f, camera.transform.position.y, 2);
        }

        [Fact]
        public void AnAcceptCancelDialogIgnoresPressesWhileFadingInAndAnswersOnce()
        {
            TestGame.StartToMainMenu();
            var dialog = Object.Instantiate(Resources.Load<GameObject>("Dialogs/InteractiveDialog")).GetComponent<InteractiveDialog>();
            int accepted = 0, cancelled = 0;
            // The accept callback hides the dialog itself; cancel only counts.
            dialog.Init(() => cancelled++, () => { accepted++; dialog.HideDialog(); });
            Button accept = dialog.transform.GetChild(0).GetComponent<Button>();

            dialog.ShowDialog();
            // The click lands while the show animation is still running, so it is ignored and
            // accepted stays 0.
            Assert.True(dialog.IsAnimating());
            accept.onClick.Invoke();
            Assert.Equal(0, accepted);

            Frames(20);
            Assert.True(dialog.IsWaitingForResponse);
            accept.onClick.Invoke();
            // The second click comes after the dialog has answered, so accepted stays at 1.
            accept.onClick.Invoke();
            Assert.Equal(1, accepted);
            Assert.Equal(0, cancelled);
            Assert.False(dialog.IsWaitingForResponse);
            Frames(20);
            Assert.False(dialog.gameObject.activeSelf);
        }

        [Fact]
        public void ARumbleShakesTheMainCameraAndPutsItBack()
        {
            TestGame.StartToMainMenu();
            CameraManager camera = CameraManager.Instance;
            Vector3 rest = camera._camera.transform.localPosition;
            Vector3 guiRest = camera._GUICamera.transform.localPosition;

            // Shakes only the main camera upward with magnitude 4 for 0.5 seconds; the GUI camera
            // keeps its resting local position.
            camera.Rumble(0.5f, 4f, Vector3.up, 0, CameraManager.RumblerType.MainCamera);
            Frames(3);
            Assert.True(camera._camera.transform.localPosition.y > rest.y + 3f);
            Assert.Equal(guiRest, camera._GUICamera.transform.localPosition);

            Frames(40);
            // Forty frames after the shake ends, the main camera is back at exactly its resting
            // local position.
            Assert.Equal(rest, camera._camera.transform.localPosition);
        }
    }
}
