/*
 * Exercises lighthouse customization on the map from start to finish. This covers opening the
 * paint popup with a long press, previewing and buying paints with coins, the free story-driven
 * paint step, the map tutorial, and the order of a state change's animations. Seed writes the
 * starting credits and lighthouse state before StartToTheMap. The static helpers read results back
 * from the scene: the prefab spawned under a map element, an Animator's current state, and the
 * number of frames until a condition holds. Tests that check persistence reset the engine and
 * singletons, then start the map again from saved data.
 */
using System.Collections.Generic;
using FendaDex.Persistence;
using Match3;
using UnityEngine;
using Valroren.CityBuilding;
using Valroren.CityBuilding.ScreenFlow;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class CustomizationTests : GameTest
    {
        /// <summary>
        /// Saves the credit record (5 lives plus the given shells and coins), sets FixtureVersion
        /// to 14, and stores the lighthouse state and option, all before the map starts.
        /// </summary>
        static void Seed(int coins, int shells, string lighthouseState, string lighthouseOption)
        {
            TPObjectSerializer.Instance.SerializeAndSave("_TPCreditManager", new Dictionary<string, double> { { "playerLives", 5 }, { "playerShells", shells }, { "playerSC", coins } });
            PlayerPrefs.SetInt("FixtureVersion", 14);
            MapDB.GetDB().UpdateOrCreateMapElement("lighthouse", lighthouseState, lighthouseOption);
        }

        static string StateOf(string element)
        {
            // The first child under Map/element is the prefab spawned for the current state and
            // option. Its name, such as "lighthouse_painted_blue(Clone)", therefore reveals both.
            return Player.Host.FindObject("Map/" + element).transform.GetChild(0).name;
        }

        static string AnimatorState(string path)
        {
            // Checks layer 0 against a fixed list of state names and returns the first match.
            // Returns null when the current state is none of them.
            var info = Player.Host.FindObject(path).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            foreach (var name in new[] { "Idle", "Destroy", "Gone", "Hidden", "Create", "Shown" })
            {
                if (info.IsName(name)) return name;
            }
            return null;
        }

        static void PlayTheActiveMission(Player.Host host)
        {
            host.Run("tap MissionTablet(Clone)");
            host.Run("wait 3");
            host.Run("tap DoActionButton");
        }

        [Fact]
        public void HoldingTheLighthouseBuysThePreviewedPaintWithCoinsAndKeepsItAfterARestart()
        {
            Seed(120, 0, "painted", "red");
            var host = StartToTheMap();
            var cameraBefore = Camera.main.transform.position;
            // A 2-second hold opens the popup with a cancel button, and the camera pans left (its
            // x decreases).
            host.Run("hold lighthouse_painted_red(Clone) 2");
            host.Run("wait 1");
            Assert.NotNull(Player.Host.FindObject("CustomizationPopup(Clone)/Popup/CancelButton"));
            Assert.Equal("lighthouse_blue", Player.Host.FindObject("CustomizationThumbnail(Clone)[1]").transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.True(Camera.main.transform.position.x < cameraBefore.x);
            // Tapping a thumbnail previews the paint on the map before any purchase. The
            // lighthouse becomes painted blue and the balloon shows a price of 50.
            host.Run("tap CustomizationThumbnail(Clone)[1]");
            host.Run("wait 1");
            Assert.Equal("lighthouse_painted_blue(Clone)", StateOf("lighthouse"));
            Assert.Equal("50", Player.Host.FindObject("Balloon/LockedPanel/Price").GetComponent<UnityEngine.UI.Text>().text);
            host.Run("tap AcceptButton");
            host.Run("wait 2");
            Assert.Null(Player.Host.FindObject("CustomizationPopup(Clone)"));
            // 120 - 50 = 70.
            Assert.Equal(70, PlayerStatus.GetCurrentSC());

            // Resetting the engine and forgetting the singletons acts as a restart, so the paint
            // and the balance must be read back from saved data.
            Engine.Reset();
            ForgetSingletons();
            StartToTheMap();
            Assert.Equal("lighthouse_painted_blue(Clone)", StateOf("lighthouse"));
            Assert.Equal(70, PlayerStatus.GetCurrentSC());
        }

        [Fact]
        public void CancelPutsBackTheSavedPaintAndABoughtPaintIsFree()
        {
            Seed(120, 0, "painted", "red");
            var host = StartToTheMap();
            host.Run("hold lighthouse_painted_red(Clone) 2");
            host.Run("wait 1");
            host.Run("tap CustomizationThumbnail(Clone)[2]");
            host.Run("wait 1");
            // Cancelling after previewing thumbnail 2 restores the saved red paint and charges
            // nothing.
            host.Run("tap CancelButton");
            host.Run("wait 2");
            Assert.Equal("lighthouse_painted_red(Clone)", StateOf("lighthouse"));
            Assert.Equal(120, PlayerStatus.GetCurrentSC());

            host.Run("hold lighthouse_painted_red(Clone) 2");
            host.Run("wait 1");
            host.Run("tap CustomizationThumbnail(Clone)[2]");
            host.Run("wait 1");
            host.Run("tap AcceptButton");
            host.Run("wait 2");
            // Thumbnail 2 (yellow) was just bought for 50. Switching to another thumbnail and back
            // shows it as unlocked, and accepting it again is free, so the balance stays at 70.
            host.Run("hold lighthouse_painted_yellow(Clone) 2");
            host.Run("wait 1");
            host.Run("tap CustomizationThumbnail(Clone)[0]");
            host.Run("wait 1");
            host.Run("tap CustomizationThumbnail(Clone)[2]");
            host.Run("wait 1");
            Assert.True(Player.Host.FindObject("Balloon/UnlockedText").activeInHierarchy);
            host.Run("tap AcceptButton");
            host.Run("wait 2");
            Assert.Equal("lighthouse_painted_yellow(Clone)", StateOf("lighthouse"));
            Assert.Equal(70, PlayerStatus.GetCurrentSC());
        }

        [Fact]
        public void TooFewCoinsOpenTheShopAndCustomizationStartsAgainWhenItCloses()
        {
            // 20 coins are below the price of 50 for thumbnail 1.
            Seed(20, 0, "painted", "red");
            var host = StartToTheMap();
            host.Run("hold lighthouse_painted_red(Clone) 2");
            host.Run("wait 1");
            host.Run("tap CustomizationThumbnail(Clone)[1]");
            host.Run("wait 1");
            host.Run("tap AcceptButton");
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("ShopPopup(Clone)"));
            Assert.Equal(20, PlayerStatus.GetCurrentSC());
            host.Run("tap ShopPopup(Clone)/Popup/CloseButton");
            host.Run("wait 2");
            // Closing the shop restarts customization with the same thumbnail selected, while the
            // saved option is still red.
            Assert.NotNull(Player.Host.FindObject("CustomizationPopup(Clone)"));
            Assert.True(Player.Host.FindObject("CustomizationThumbnail(Clone)[1]").GetComponent<UnityEngine.UI.Toggle>().isOn);
            Assert.Equal("red", MapDB.GetDB().GetMapElement("lighthouse").CurrentOptionId);
        }

        [Fact]
        public void TheStoryPaintsTheLighthouseThroughTheFreePopupAndGoesOnAfterAccept()
        {
            // The balance starts at 0, so the final balance check shows that the story's paint
            // popup charged nothing.
            Seed(0, 5, "repaired", "");
            PlayerPrefs.SetString("activeMissions", "3=0/1");
            PlayerPrefs.SetInt("currentDay", 1);
            var host = StartToTheMap();
            PlayTheActiveMission(host);
            host.Run("wait 5");
            FinishTheDialog(host);
            // The dialog asks for a name before the customization popup opens.
            host.Run("type NameInput Ana");
            host.Run("tap OkButton");
            host.Run("wait 3");
            Assert.NotNull(Player.Host.FindObject("CustomizationPopup(Clone)"));
            // This popup has no cancel button and the dialog has no continue button, so the only
            // way forward is to pick a paint and accept.
            Assert.Null(Player.Host.FindObject("CustomizationPopup(Clone)/Popup/CancelButton"));
            Assert.NotNull(Player.Host.FindObject("TutorialBox/NarrativeTutorialText"));
            Assert.Null(Player.Host.FindObject("SayDialog/ContinueButton"));
            host.Run("tap CustomizationThumbnail(Clone)[2]");
            host.Run("wait 1");
            host.Run("tap AcceptButton");
            host.Run("wait 2");
            Assert.Equal("The lighthouse shines in its new colours.", Player.Host.FindObject("SayDialog/StoryText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal("lighthouse_painted_yellow(Clone)", StateOf("lighthouse"));
            Assert.Equal("yellow", MapDB.GetDB().GetMapElement("lighthouse").CurrentOptionId);
            Assert.Equal(0, PlayerStatus.GetCurrentSC());
            // Accepting stores the narrative tutorial flag in TPPlayerPrefs.
            Assert.True(TPPlayerPrefs.Instance.Get<bool>(CustomizationTutorialFlow.NARRATIVE_TUTORIAL, false));
        }

        [Fact]
        public void TheMapTutorialWaitsForTheConfiguredMissionsThenPointsAtTheLighthouseAndKeepsItsSteps()
        {
            Seed(120, 5, "ruined", "");
            // The map tutorial counter starts at 1. No tutorial popup appears after the first
            // mission, and the counter reads 2 once the tablet is opened again.
            TPPlayerPrefs.Instance.Set<int>(CustomizationTutorialFlow.MAP_TUTORIAL_COUNTER, 1);
            var host = StartToTheMap();
            PlayTheActiveMission(host);
            host.Run("wait 5");
            FinishTheDialog(host);
            host.Run("wait 1");
            Assert.Null(Player.Host.FindObject("CustomizationMapTutorialPopup(Clone)"));

            host.Run("tap MissionTablet(Clone)");
            host.Run("wait 5");
            Assert.Equal(2, TPPlayerPrefs.Instance.Get<int>(CustomizationTutorialFlow.MAP_TUTORIAL_COUNTER, 0));
            host.Run("tap DoActionButton");
            host.Run("wait 5");
            FinishTheDialog(host);
            host.Run("tap NewDayTemplateAnimation(Clone)");
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("CustomizationMapTutorialPopup(Clone)"));
            // After the second mission and the new-day animation, the tutorial popup shows with
            // the camera x at -4 (to one decimal place) and the step saved as PRE.
            Assert.Equal(-4f, Camera.main.transform.position.x, 1);
            Assert.Equal(MapTutorialSteps.PRE, TPPlayerPrefs.Instance.Get<MapTutorialSteps>(CustomizationTutorialFlow.MAP_TUTORIAL_STEP, MapTutorialSteps.DEFAULT));

            Engine.Reset();
            ForgetSingletons();
            // After the restart the lighthouse is set to painted red so it can be held. The saved
            // PRE step opens the popup in map tutorial mode without a cancel button, and accepting
            // moves the step to FINISHED.
            MapDB.GetDB().UpdateOrCreateMapElement("lighthouse", "painted", "red");
            host = StartToTheMap();
            Assert.Equal(MapTutorialSteps.PRE, TPPlayerPrefs.Instance.Get<MapTutorialSteps>(CustomizationTutorialFlow.MAP_TUTORIAL_STEP, MapTutorialSteps.DEFAULT));
            host.Run("hold lighthouse_painted_red(Clone) 2");
            host.Run("wait 1");
            Assert.NotNull(Player.Host.FindObject("TutorialBox/MapTutorialText"));
            Assert.Null(Player.Host.FindObject("CustomizationPopup(Clone)/Popup/CancelButton"));
            host.Run("tap AcceptButton");
            host.Run("wait 2");
            Assert.Equal(MapTutorialSteps.FINISHED, TPPlayerPrefs.Instance.Get<MapTutorialSteps>(CustomizationTutorialFlow.MAP_TUTORIAL_STEP, MapTutorialSteps.DEFAULT));
        }

        [Fact]
        public void ALongPressOnAStaticElementShowsItIsNotCustomizable()
        {
            var host = StartToTheMap();
            // A 1-second hold shows nothing, and only the 2-second hold shows the not-customizable
            // text. No customization popup opens for this element.
            host.Run("hold pier_broken(Clone) 1");
            Assert.Null(Player.Host.FindObject("NotCustomizableText(Clone)"));
            host.Run("hold pier_broken(Clone) 2");
            Assert.Equal("This can't be customized", Player.Host.FindObject("NotCustomizableText(Clone)/Text").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Null(Player.Host.FindObject("CustomizationPopup(Clone)"));
        }

        [Fact]
        public void AStateChangePlaysItsAnimationsInCategoryOrderThenTheFx()
        {
            Seed(0, 5, "ruined", "");
            var host = StartToTheMap();
            PlayTheActiveMission(host);
            // Waits for Debris to leave Idle, then times each later part from the one before. The
            // gaps are summed, so grass, rocks, wall and dust become offsets from the start of
            // Debris of about 24, 48, 72 and 108 frames. That is a 24-frame step per category,
            // then 36 more before the dust.
            FramesUntil(() => AnimatorState("lighthouse_ruined(Clone)/Debris") != "Idle");
            Assert.Equal("Idle", AnimatorState("lighthouse_ruined(Clone)/Grass"));
            int grass = FramesUntil(() => AnimatorState("lighthouse_ruined(Clone)/Grass") != "Idle");
            int rocks = grass + FramesUntil(() => AnimatorState("lighthouse_ruined(Clone)/Rocks") != "Idle");
            int wall = rocks + FramesUntil(() => AnimatorState("lighthouse_ruined(Clone)/Wall") != "Idle");
            int dust = wall + FramesUntil(() => AnimatorState("lighthouse_ruined(Clone)/Dust") != "Idle");
            Assert.InRange(grass, 22, 26);
            Assert.InRange(rocks, 46, 50);
            Assert.InRange(wall, 70, 74);
            Assert.InRange(dust, 106, 110);
            Assert.Equal("Destroy", AnimatorState("lighthouse_ruined(Clone)/Dust"));

            // The repaired prefab appears before the transition fx. By the time the fx exists,
            // Light and Garden are already in Shown.
            FramesUntil(() => Player.Host.FindObject("Map/lighthouse/lighthouse_repaired(Clone)") != null);
            Assert.Null(Player.Host.FindObject("MapTransitionFx(Clone)"));
            FramesUntil(() => Player.Host.FindObject("MapTransitionFx(Clone)") != null);
            Assert.Equal("Shown", AnimatorState("lighthouse_repaired(Clone)/Light"));
            Assert.Equal("Shown", AnimatorState("lighthouse_repaired(Clone)/Garden"));
        }

        /// <summary>
        /// Advances engine frames until condition is true and returns how many frames that took, or
        /// 0 if it already holds. The post-increment check fails once 1200 frames have passed, so a
        /// condition that never becomes true fails the test instead of looping forever.
        /// </summary>
        static int FramesUntil(System.Func<bool> condition)
        {
            int frames = 0;
            while (!condition())
            {
                Assert.True(frames++ < 60 * 20);
                Engine.Frame();
            }
            return frames;
        }
    }
}
