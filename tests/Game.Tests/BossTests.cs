using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The bosses at the end of each dungeon's last floor. Their animations' events (the end of a wake or death
    // animation, the end of a move) are called by hand, as the animator would.
    public class BossTests
    {
        // The hero, armed, walks through the last floor's boss door; the area past it wakes the boss.
        static T EnterBossRoom<T>(ItemMaster.Culture culture) where T : BossBehaviour
        {
            TestGame.PlayTown(1);
            // The town's music starts a while after it is loaded, in the town.
            TestGame.RunUntil(() => !PlaylistManager.Instance.IsInvoking("StartShopPlaylist"), 300, "the town's music");
            HeroMerchant hero = HeroMerchant.Instance;
            hero.heroMerchantInventory.SetEquippedItemByType(ItemStack.Create(ItemDatabase.GetItemByName("Training Sword"), 1), HeroMerchantInventory.EquipmentSlot.Weapon1);
            GameManager.Instance.LoadDungeonScene(culture, 2);
            TestGame.WaitForFloor("the last floor");

            DungeonBossRoom room = DungeonManager.Instance.bossRoom;
            hero.TeleportToFloorEnd();
            EngineLoop.Run(2);
            room.bossRoomEnterDoor.OnPlayerEnter(hero.gameObject);
            room.bossRoomEnterDoor.OnDoorClosed();
            EngineLoop.Run(2);
            Assert.Equal(room, DungeonManager.Instance.currentDungeonRoom);

            room.GetComponentInChildren<DungeonRoomBossAlertArea>().SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
            Assert.True(hero.IsInCombat);
            Assert.False(hero.canUsePendant);
            return (T)room.Boss;
        }

        // The hero entering a boss's hit area (the engine's trigger message) is hurt.
        static void AssertHurtsTheHero(Collider2D area)
        {
            Stat health = HeroMerchant.Instance.heroMerchantStats.currentHealth;
            float before = health.Value;
            area.SendMessage("OnTriggerEnter2D", HeroMerchant.Instance.GetComponent<Collider2D>());
            Assert.True(health.Value < before);
        }

        // What the room gives for a beaten boss: the culture, the chest, the way out.
        static void AssertRewarded(DungeonBossRoom room, ItemMaster.Culture culture)
        {
            Assert.Equal(culture, GameManager.Instance.bossDefeatedCulture);
            Assert.True(room.bossChest.gameObject.activeSelf);
            Assert.False(HeroMerchant.Instance.IsInCombat);
        }

        [Fact]
        public void TheGolemKingPushesAfterEachMoveInTurnButNotOnceDead()
        {
            GolemKingBoss king = EnterBossRoom<GolemKingBoss>(ItemMaster.Culture.Golem);
            king.EndedBossStartAnimation();
            Animator animator = king.GetComponent<Animator>();
            Animator lights = king.pushAttack.lightsAnimator;

            var moves = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                king.OnMovemmentEnded();
                moves.Add(animator.GetInteger("curentMovemment"));
                Assert.True(lights.GetBool("Glow"));
                king.pushAttack.EndPush();
                lights.ResetTrigger("Glow");
            }
            Assert.Equal(new[] { 2, 0, 1, 2 }, moves);

            // His rocks come down round him, one column after another.
            king.DoRocksAttack();
            EngineLoop.Run(90);
            Assert.True(king.golemKingRocks.Count(r => r.isActive && r.transform.parent.parent == king.transform) > 10);

            // The slime arm: aimed at the hero, shot, swept across the room (the hero hit by it), drawn back; the
            // eyeball and the books of his other animations.
            Stat health = HeroMerchant.Instance.heroMerchantStats.currentHealth;
            TestGame.WithoutErrors(() =>
            {
                king.StartChasingPlayer();
                EngineLoop.Run(10);
                king.StopChasingPlayer();
                king.ShootStickyArmInTheCurrentDirection();
                king.DoSwipeAttack();
                float before = health.Value;
                king.stickyArmReference.transform.SendMessage("OnCollisionEnter2D", new Collision2D { collider = HeroMerchant.Instance.GetComponent<Collider2D>() });
                Assert.True(health.Value < before);
                TestGame.RunUntil(() => animator.GetBool("FinishedStickyArmAttack"), 400, "the swipe's end");
                king.RecoverStickyArm();
                EngineLoop.Run(90);
                king.SpawnEyeball();
                king.BooksHit();
            });
            // The eyeball rolls away from the hero's sword that strikes it.
            Vector3 eye = king.eyeball.transform.position;
            Collider2D sword = HeroMerchant.Instance.GetComponentInChildren<WeaponCollisionDetection>(true).GetComponent<Collider2D>();
            king.eyeball.transform.SendMessage("OnTriggerEnter2D", sword);
            EngineLoop.Run(10);
            Assert.True(Vector3.Distance(eye, king.eyeball.transform.position) > 10f);

            king.enemy.enemyStats.CurrentHealth = 0;
            king.OnMovemmentEnded();
            Assert.False(lights.GetBool("Glow"));
            king.EndedBossDieAnimation();
            AssertRewarded((DungeonBossRoom)king.enemy.enemyRoom, ItemMaster.Culture.Golem);
        }

        [Fact]
        public void TheMutaeSkipsItsSeedsWhileItsCuttingsAreAtTheCapAndTakesThemWithItsDeath()
        {
            CarnivorousMutaeBossBehaviour mutae = EnterBossRoom<CarnivorousMutaeBossBehaviour>(ItemMaster.Culture.Forest);
            mutae.OnEndedBossStartAnimation();
            Animator animator = mutae.GetComponent<Animator>();
            Assert.Equal(1, animator.GetInteger("curentMovemment"));

            // Its seeds land after two seconds and grow into cuttings.
            for (int i = 0; i < mutae.maxSpawnedEnemies; i++)
                mutae.DoSpawnAttack();
            EngineLoop.Run(150);
            List<CuttingBehaviour> cuttings = Object.FindObjectsOfType<CuttingBehaviour>().ToList();
            Assert.Equal(mutae.maxSpawnedEnemies, cuttings.Count);
            // A cutting's shot flies at the hero.
            TestGame.WithoutErrors(() =>
            {
                cuttings[0].ShootProjectile();
                Transform shot = Object.FindObjectOfType<CuttingProjectile>().transform;
                Vector3 from = shot.position;
                EngineLoop.Run(10);
                Assert.True(Vector3.Distance(from, shot.position) > 20f);
            });

            var moves = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                mutae.OnMovemmentEnded();
                moves.Add(animator.GetInteger("curentMovemment"));
            }
            Assert.Equal(new[] { 2, 3, 0, 2 }, moves);

            // A cutting cut down frees a place for the seeds.
            cuttings[0].enemy.enemyStats.CurrentHealth = 0;
            mutae.OnMovemmentEnded();
            mutae.OnMovemmentEnded();
            Assert.Equal(0, animator.GetInteger("curentMovemment"));
            mutae.OnMovemmentEnded();
            Assert.Equal(1, animator.GetInteger("curentMovemment"));

            mutae.enemy.enemyStats.CurrentHealth = 0;
            EngineLoop.Step();
            Assert.All(cuttings.Skip(1), c => Assert.True(c == null));
            Assert.Equal(1, HeroStatistics.Instance.carnivorousMutaesKilledThisRun);
            // Dead, it wanders no more, once its fall has put it off the room's middle.
            EngineLoop.Run(60);
            Vector3 at = mutae.transform.position;
            EngineLoop.Run(300);
            Assert.Equal(at, mutae.transform.position);
            mutae.OnEndedBossDieAnimation();
            mutae.EndedBossDieAnimation();
            AssertRewarded(DungeonManager.Instance.bossRoom, ItemMaster.Culture.Forest);
        }

        [Fact]
        public void NajasHeadTakesNoHarmUntilItsBodyPiecesAreDestroyed()
        {
            DesertBossBehaviour naja = EnterBossRoom<DesertBossBehaviour>(ItemMaster.Culture.Desert);
            naja.OnEndedBossStartAnimation();
            EnemyStats head = naja.enemy.enemyStats;
            List<DesertBossBodyPiece> pieces = new List<DesertBossBodyPiece>(naja.pieces);
            Assert.Equal(4, pieces.Count);

            // The next moves until the charge: the head turns to the hero, charges and ends on the wall it hits. Then
            // the pieces bounce round the room for ten seconds.
            Animator animator = naja.GetComponent<Animator>();
            Collider2D wall = DungeonManager.Instance.bossRoom.roomDoorsBoundaries[DungeonLevelBlueprint.North].GetComponent<Collider2D>();
            TestGame.WithoutErrors(() =>
            {
                for (int i = 0; i < 20 && animator.GetInteger("curentMovemment") != 0; i++)
                    naja.OnMovemmentEnded();
                TestGame.RunUntil(() => animator.GetBool("charge"), 150, "the charge");
                naja.ChargePrepared();
                EngineLoop.Run(5);
                naja.head.transform.SendMessage("OnCollisionEnter2D", new Collision2D { collider = wall });
                Assert.True(animator.GetBool("endCharge"));
                for (int i = 0; i < 20 && animator.GetInteger("curentMovemment") != 5; i++)
                    naja.OnMovemmentEnded();
                naja.SendMessage("PiecesOutAttack");
                EngineLoop.Run(610);
            });

            foreach (DesertBossBodyPiece piece in pieces)
            {
                head.CurrentHealth = 0;
                Assert.True(head.isAlive);
                piece.enemy.enemyStats.CurrentHealth = 0;
                Assert.DoesNotContain(piece, naja.pieces);
            }
            Assert.Empty(naja.pieces);

            head.CurrentHealth = 0;
            Assert.False(head.isAlive);
            Assert.Equal(1, HeroStatistics.Instance.najaKilledThisRun);
            naja.OnEndedBossDieAnimation();
            AssertRewarded(DungeonManager.Instance.bossRoom, ItemMaster.Culture.Desert);
        }

        [Fact]
        public void NajasSpiralFireHurtsTheHeroItHitsAndTheShotBurnsOut()
        {
            DesertBossBehaviour naja = EnterBossRoom<DesertBossBehaviour>(ItemMaster.Culture.Desert);
            naja.OnEndedBossStartAnimation();
            // The attack's animation event: a ring of four shots every tenth of a second.
            naja.StartSpiralFireAttack();
            EngineLoop.Run(3);
            List<DesertBossFireProyectile> shots = Object.FindObjectsOfType<DesertBossFireProyectile>().ToList();
            Assert.Equal(4, shots.Count);
            Vector3 from = shots[1].transform.position;

            HeroMerchant hero = HeroMerchant.Instance;
            Stat health = hero.heroMerchantStats.currentHealth;
            float expected = health.Value - hero.CalcHitDamage(naja.enemy.enemyStats.strength, hero.heroMerchantStats.defense.Value);
            // A shot flies into the hero (the engine's collision message).
            shots[0].SendMessage("OnCollisionEnter2D", new Collision2D { collider = hero.GetComponent<Collider2D>() });
            Assert.Equal(expected, (float)health.Value);
            Assert.True(health.Value < health.maxValue);
            EngineLoop.Run(30);
            Assert.True(shots[0] == null);
            Assert.True(Vector3.Distance(from, shots[1].transform.position) > 100f);
        }

        [Fact]
        public void TheTeslaBossNeverRepeatsAMoveAndItsDeathLowersTheRoomsBarriers()
        {
            TeslaBoss tesla = EnterBossRoom<TeslaBoss>(ItemMaster.Culture.Tech);
            DungeonBossRoom room = DungeonManager.Instance.bossRoom;
            Assert.True(room.upperBarrier.GetBool("Activate"));
            tesla.OnEndedBossStartAnimation();
            Animator animator = tesla.GetComponent<Animator>();

            var moves = new List<int>();
            for (int i = 0; i < 8; i++)
            {
                TestGame.RunUntil(() => animator.GetInteger("CurrentMovemment") >= 0, 400, "the next move");
                moves.Add(animator.GetInteger("CurrentMovemment"));
                // The end of the move's animation.
                tesla.SendMessage("OnMovemmentEnded");
                Assert.Equal(-1, animator.GetInteger("CurrentMovemment"));
            }
            for (int i = 1; i < moves.Count; i++)
                Assert.NotEqual(moves[i - 1], moves[i]);
            Assert.True(moves.Distinct().Count() > 2);
            // Nor does it land where it stood, jump after jump.
            for (int i = 0; i < 6; i++)
            {
                Vector3 from = tesla.transform.position;
                tesla.TeleportToRandomFixedPoint();
                Assert.NotEqual(from, tesla.transform.position);
            }

            // The half circle's beam sweeps; the electrified wave's collider takes its shape.
            TestGame.WithoutErrors(() =>
            {
                tesla.PrepareHalfCirlcleAttack();
                tesla.HalfCircleAttack();
                EngineLoop.Run(30);
                // As it sweeps, the beam's branches are as wide as their size.
                LightningBeamMesh beam = tesla.halfCircleAttack.mesh;
                Vector3[] branch = null;
                TestGame.RunUntil(() => (branch = beam.GetComponentsInChildren<MeshFilter>().Where(x => x.gameObject != beam.gameObject)
                    .Select(x => x.mesh.vertices).FirstOrDefault(x => x.Length > 0)) != null, 30, "a branch of the beam");
                Assert.Equal(2 * beam.secondaryRaysSize, Vector3.Distance(branch[0], branch[1]), 3);
                EngineLoop.Run(40);
                tesla.ElectrifiedWaveAdvise();
                tesla.ElectrifiedWaveAttack();
                EngineLoop.Run(30);
                Assert.NotEmpty(tesla.electrifiedWaveCollider.points);
                AssertHurtsTheHero(tesla.electrifiedWaveCollider);
                EngineLoop.Run(220);
            });

            tesla.enemy.enemyStats.CurrentHealth = 0;
            Assert.True(room.lowerBarrier.GetBool("Activate"));
            tesla.OnEndedBossDieAnimation();
            Assert.True(room.upperBarrier.GetBool("Deactivate"));
            Assert.True(room.lowerBarrier.GetBool("Deactivate"));
            AssertRewarded(room, ItemMaster.Culture.Tech);
        }

        // The machine's wake animation (its events: the boss's bar, his wake-up sound, its end) ends in Gizmo's talk,
        // the first time; A goes through it, and its end gives the panels back (the pause is allowed from the wake on).
        static void TalkToGizmo(GizmoBoss gizmo)
        {
            TestGame.WithoutErrors(() =>
            {
                foreach (string step in new[] { "ShowBossGUI", "PlayBossWakeUpSound", "OnWakeUpFinished" })
                    gizmo.machine.SendMessage(step);
            });
            for (int i = 0; i < 40 && !GUIManager.Instance.canOpenPanels; i++)
            {
                Input.PressKey(KeyCode.J);
                EngineLoop.Run(3);
            }
            Assert.True(GUIManager.Instance.canOpenPanels);
        }

        [Fact]
        public void GizmoBeatenCrawlsIntoHisMachineAndComesBackAsItsSecondPhase()
        {
            GizmoBoss gizmo = EnterBossRoom<GizmoBoss>(ItemMaster.Culture.Unknown);
            DungeonFinalBossRoom room = (DungeonFinalBossRoom)DungeonManager.Instance.bossRoom;
            TalkToGizmo(gizmo);

            gizmo.enemy.enemyStats.CurrentHealth = 0;
            Assert.Equal(gizmo, room.Boss);
            Assert.NotEqual(ItemMaster.Culture.Unknown, GameManager.Instance.bossDefeatedCulture);

            // Once down, he crawls to the machine, which takes him in.
            gizmo.AlmostDieAnimationFinished();
            Animator machine = gizmo.machine.GetComponent<Animator>();
            TestGame.RunUntil(() => machine.GetBool("EnterMachine"), 900, "Gizmo in his machine");
            Assert.True(Vector2.Distance(gizmo.machine.position, gizmo.transform.position) < 1f);
            // The end of the machine's explosion.
            gizmo.machine.SendMessage("OnMachineExplodeFinished");
            EngineLoop.Run(90);

            Assert.Equal(room.bossPhase2, room.Boss);
            Assert.True(room.bossPhase2.gameObject.activeSelf);
            Assert.False(gizmo.gameObject.activeSelf);
            Assert.True(room.secondPhaseRoom.activeSelf);
            Assert.False(room.firstPhaseRoom.activeSelf);
        }

        [Fact]
        public void GizmosSecondPhaseDeathLeadsIntoTheEndingInTheTown()
        {
            GizmoBoss gizmo = EnterBossRoom<GizmoBoss>(ItemMaster.Culture.Unknown);
            DungeonFinalBossRoom room = (DungeonFinalBossRoom)DungeonManager.Instance.bossRoom;
            TalkToGizmo(gizmo);
            room.ReplaceBoss();
            GizmoPhase2Boss phase2 = (GizmoPhase2Boss)room.bossPhase2;
            phase2.OnEndedBossStartAnimation();
            // The crack sends the tentacles to their warps; each tentacle's clip opens its own, which brings an enemy.
            Enemy[] before = Object.FindObjectsOfType<Enemy>();
            List<Enemy> minions = null;
            TestGame.WithoutErrors(() =>
            {
                phase2.SpawnCrack();
                phase2.leftTentacle.SendMessage("ActivateSpawner");
                phase2.rightTentacle.SendMessage("ActivateSpawner");
                EngineLoop.Run(130);
                minions = Object.FindObjectsOfType<Enemy>().Except(before).ToList();
            });
            Assert.NotEmpty(minions);
            // Hugging his machine he sends out waves, which hurt the hero they reach.
            phase2.DoWave();
            AssertHurtsTheHero(phase2.waveCircle);

            phase2.enemy.enemyStats.CurrentHealth = 0;
            EngineLoop.Step();
            Assert.All(minions, minion => Assert.True(minion == null));
            Assert.Equal(ItemMaster.Culture.Unknown, GameManager.Instance.bossDefeatedCulture);

            // The corruption grows for ten seconds; then the screen fades and the hero is back in the town.
            TestGame.RunUntil(() => GameManager.Instance.IsTownSceneLoaded() && GameManager.Instance.NotLoadingScene, 1200, "the town");
            Assert.Equal("Town", TestGame.ActiveScene);
            // There the ending plays.
            bool finished = false;
            TestGame.RunUntil(() => Steamworks.SteamUserStats.GetAchievement("FINISH_GAME", out finished) && finished, 60, "the ending");
            Assert.NotNull(Object.FindObjectOfType<EndGameCinematic>());
            Assert.False(HeroMerchant.Instance.heroMerchantController.IsMoveInputEnabled());
        }
    }
}
