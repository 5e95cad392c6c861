// The start's enemy prefabs: one under each path that the console debug panel lists, "Enemies/<Folder>/<name>" (the
// folders of EnemiesPrefabRegister), with the behaviour class that is that enemy's and what its Init, Start and
// Update read: its child parts, the shots and enemies it makes (under "Enemies/Attacks/"); its stats are those of its
// name in Resources "EnemyStats". Five of them (HermitSlime, ForestLandscaper, ForestSeeder, FruitTurret,
// SpiningMushroom) have no behaviour class of their own among the scripts and get the common one, EnemyBehaviour.
using System.Collections.Generic;
using PixelArtRotation;
using UnityEngine;

namespace Start
{
    public static partial class Scenes
    {
        const string EnemyAttacks = "Enemies/Attacks/";
        // The cultures' indexes in EnemyFolders; the unknown dungeon's enemies have a folder of their own.
        const int Golem = 0, Forest = 1, Desert = 2, Tesla = 3, Unknown = -1;

        static void RegisterEnemies()
        {
            // Every culture's baby slime and slime (the Golem's without the culture's name), and the Golem's and the
            // Forest's tangles: the Desert's and Tesla's are the cloth and tesla tangles, of classes of their own. And
            // the chest enemies, of the same name in every culture's folder; the gold one shoots.
            GameObject goldShot = Shot<GoldMimicProjectile>("GoldMimicShot", shot => shot.particleSystem = Particles(shot.gameObject, "Crash"), EnemyAttacks);
            for (int i = 0; i < EnemyFolders.Length; i++)
            {
                EnemyBehaviour.CommonEnemyCulture culture = EnemyCultures[i];
                string prefix = i == Golem ? "" : culture.ToString();
                Enemy<BabySlimeBehaviour>(i, prefix + "BabySlime", baby => baby.babySlimeCulture = culture);
                Enemy<Slime2_0Behaviour>(i, prefix + "Slime", slime =>
                {
                    Child(slime.gameObject, "WillAbsorbedPoint");
                    slime.slimeCulture = culture;
                });
                if (i <= Forest)
                    Enemy<TangleBehaviour>(i, prefix + "Tangle", tangle => tangle.tangleCulture = culture);

                Enemy<WoodMimic>(i, "WoodMimic", mimic =>
                {
                    ChestEnemy<SoundsWoodMimic>(mimic);
                    mimic.slamEffect = Particles(mimic.gameObject, "Slam");
                });
                Enemy<IronMimic>(i, "IronMimic", mimic =>
                {
                    ChestEnemy<SoundsIronMimic>(mimic);
                    mimic.slamEffect = Particles(mimic.gameObject, "Slam");
                });
                Enemy<GoldMimic>(i, "GoldMimic", mimic =>
                {
                    ChestEnemy<SoundsGoldMimic>(mimic);
                    // It rolls in particles of its own and pushes with its body's box.
                    mimic.gameObject.AddComponent<ParticleSystem>();
                    mimic.pushCollider = mimic.GetComponent<BoxCollider2D>();
                    mimic.goldMimicProjectile = goldShot;
                });
            }

            // Both turrets are of the turret class that counts golem turrets' deaths.
            GameObject turretShot = Shot<BrokenGolemTurretProjectile>("GolemTurretShot", null, EnemyAttacks);
            foreach (string turret in new[] { "BrokenGolemTurret", "GolemTurret" })
                Enemy<BrokenGolemTurretBehaviour>(Golem, turret, t => Still(t).projectilePrefab = turretShot);
            Enemy<FlyingKamikazeGolemBehaviour>(Golem, "FlyingKamikazeGolem", kamikaze =>
            {
                Flying(kamikaze).Trails = new List<ParticleSystem> { Particles(kamikaze.gameObject, "Trail") };
                kamikaze.Attack = Hitbox(kamikaze.gameObject);
                kamikaze.Attack.SetActive(false);
            });
            Enemy<FlyingRepairGolemBehaviour>(Golem, "FlyingRepairGolem", repair =>
                Flying(repair).itemSprite = Child(repair.gameObject, "Item", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
            GameObject butlerShot = Shot<GolemButlerProjectile>("GolemButlerShot", shot => shot.rotation = shot.projectileArt.AddComponent<PixelRotation>(), EnemyAttacks);
            Enemy<GolemButlerBehaviour>(Golem, "GolemButler", butler =>
            {
                // Where it faces is the state its controller starts in.
                butler.GetComponent<Animator>().defaultState = "WalkDown";
                butler.projectilePrefab = butlerShot;
            });
            Enemy<GolemHeadBehaviour>(Golem, "GolemHead", head =>
            {
                head.runOverCollider = Child(head.gameObject, "RunOver", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
                head.runOverCollider.enabled = false;
                head.breakParticles = Particles(head.gameObject, "Break");
            });
            Enemy<GolemSoldierBehaviour>(Golem, "GolemSoldier");
            Enemy<EnemyBehaviour>(Golem, "HermitSlime");
            Enemy<GolemKamikazeBehaviour>(Golem, "KamikazeGolem");

            GameObject leaf = Shot<BladeTreeLeafProjectile>("BladeTreeLeaf", shot =>
            {
                shot.gameObject.AddComponent<CircleCollider2D>();
                shot.colliderDistace = RoomTileSize * 0.5f;
            }, EnemyAttacks);
            Enemy<BladeTreeSproutBehaviour>(Forest, "BladeTreeSprout", sprout => sprout.projectilePrefab = leaf);
            Enemy<EnemyBehaviour>(Forest, "ForestLandscaper");
            Enemy<EnemyBehaviour>(Forest, "ForestSeeder", seeder => seeder.gameObject.AddComponent<SoundsForestSeeder>());
            Enemy<EnemyBehaviour>(Forest, "FruitTurret", turret => Still(turret));
            Enemy<EnemyBehaviour>(Forest, "SpiningMushroom", mushroom => mushroom.gameObject.AddComponent<SoundsSpinningMushroom>());
            GameObject spore = Shot<SporeBushProjectile>("Spore", null, EnemyAttacks);
            Enemy<SporeBushBehaviour>(Forest, "SporeBush", bush => Still(bush).projectilePrefab = spore);
            Enemy<VenomousTangleBehaviour>(Forest, "VenomousTangle", tangle =>
            {
                tangle.enemyRenderer = tangle.GetComponentInChildren<SpriteRenderer>();
                tangle.tentacleRenderer = Child(tangle.gameObject, "Tentacle", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            });
            GameObject wind = Shot<WindTreeSproutProjectile>("Wind", null, EnemyAttacks);
            Enemy<WindTreeSproutBehaviour>(Forest, "WindTreeSprout", sprout => sprout.projectilePrefab = wind);

            Enemy<BardPuppetBehaviour>(Desert, "BardPuppet", bard =>
            {
                bard.boosteffect = Particles(bard.gameObject, "Boost");
                bard.boostMyEffect = Particles(bard.gameObject, "MyBoost");
            });
            GameObject fireball = Shot<ClothTangleFireballProyectile>("ClothTangleFireball", null, EnemyAttacks);
            Enemy<ClothTangleBehaviour>(Desert, "ClothTangle", tangle => tangle.projectilePrefab = fireball);
            GameObject fire = Shot<FirePuppetProyectile>("FirePuppetFire", shot => shot.rotator = Child(shot.gameObject, "Rotator").transform, EnemyAttacks);
            Enemy<FirePuppetBehaviour>(Desert, "FirePuppet", puppet => puppet.proyectilePrefab = fire);
            Enemy<KatamariGolemBehaviour>(Desert, "KatamariGolem");
            GameObject lava = BossAttack("LavaCatapultLava", Lava, EnemyAttacks);
            Enemy<LavaCatapultBehaviour>(Desert, "LavaCatapultGolem", catapult =>
            {
                catapult.proyectilePrefab = lava;
                catapult.trailParticles = Particles(catapult.gameObject, "Trail");
            });
            GameObject magic = Shot<MagicianPuppetProyectile>("MagicianPuppetShot", null, EnemyAttacks);
            GameObject explosion = Prefab.Make(EnemyAttacks + "MagicianPuppetExplosion", go => go.AddComponent<ParticleSystem>());
            Enemy<MagicianPuppetBehaviour>(Desert, "MagicianPuppet", magician =>
            {
                magician.proyectilePrefab = magic;
                magician.turnExplosion = explosion;
            });
            // The elementals she sends out are enemies of their own name, in her room.
            GameObject elemental = EnemyPrefab<MotherGolemElementalBehaviour>(EnemyAttacks + "MotherGolemElemental", null,
                e => e.enemyRotation = e.transform.Find("Sprite").gameObject.AddComponent<PixelRotation>());
            Enemy<MotherGolemBehaviour>(Desert, "MotherGolem", mother => mother.elementalPrefab = elemental);
            Enemy<PatrolGolemBehaviour>(Desert, "PatrolGolem", BuildPatrolGolem);

            GameObject ball = BossAttack("DeathGeneratorBall", ElectricBall, EnemyAttacks);
            GameObject ray = BossAttack("DeathGeneratorRay", go => BeamMesh<LightningBeamMesh>(go), EnemyAttacks);
            Enemy<DeathGeneratorBehaviour>(Tesla, "DeathGenerator", generator =>
            {
                generator.boostEffectT = Particles(generator.gameObject, "Boost").transform;
                generator.boostMyEffect = Particles(generator.gameObject, "MyBoost");
                generator.attackRadius = RoomTileSize * 4;
                generator.electricBallContainer = Child(generator.gameObject, "Balls").transform;
                generator.electricBallPrefab = ball;
                generator.electricBallRayPrefab = ray;
                generator.numberOfBalls = 4;
                generator.ballRadius = RoomTileSize * 4;
            });
            Enemy<ElectricPostBehaviour>(Tesla, "ElectricPost", post =>
            {
                Still(post).lightningAttack = BeamMesh<LightningMesh>(Child(post.gameObject, "Lightning"));
                post.lightningCollider = post.lightningAttack.GetComponent<PolygonCollider2D>();
                post.attackArea = RoomTileSize;
                post.ElectrifiedEffect = Particles(post.gameObject, "Electrified").transform;
            });
            Enemy<ElectromagneticBallBehaviour>(Tesla, "ElectromagneticBall");
            Enemy<GraafGeneratorBehaviour>(Tesla, "GraafGenerator", graaf =>
            {
                Flying(graaf).Trails = new List<ParticleSystem> { Particles(graaf.gameObject, "Trail") };
                graaf.Attack = Hitbox(graaf.gameObject);
                graaf.Attack.SetActive(false);
            });
            // Its arc is moved beside it, into its room, as it starts.
            Enemy<RechargerBehaviour>(Tesla, "Recharger", recharger =>
                recharger.lightningAttack = BeamMesh<ElectricArcMesh>(Child(recharger.gameObject, "Arc")));
            Enemy<RepairDroneBehaviour>(Tesla, "RepairDrone", drone => Flying(drone));
            Enemy<TechTurretBehaviour>(Tesla, "TechTurret", turret =>
            {
                GameObject beam = Child(turret.gameObject, "Beam");
                turret.beam = beam.AddComponent<LightningBeam>();
                turret.beam.mesh = BeamMesh<LightningBeamMesh>(beam);
                turret.beam.enemy = turret;
                turret.endBeam = Child(turret.gameObject, "EndBeam", typeof(SpriteRenderer));
                turret.endBeam.SetActive(false);
                turret.advisor = Particles(turret.gameObject, "Advisor");
                turret.gameObject.AddComponent<SoundsTechTurret>();
            });
            Enemy<TeslaTangleBehaviour>(Tesla, "TeslaTangle", tangle =>
                tangle.lightningAttack = BeamMesh<LightningMesh>(Child(tangle.gameObject, "Lightning")));

            // The one that comes for a hero who stays too long.
            Enemy<Wanderer>(Unknown, "Wanderer", wanderer =>
            {
                Flying(wanderer).attackRadius = RoomTileSize * 2;
                wanderer.attackBox = Hitbox(wanderer.gameObject).GetComponent<BoxCollider2D>();
                wanderer.body = wanderer.GetComponent<Rigidbody2D>();
                wanderer.chestDestruction = Particles(wanderer.gameObject, "ChestDestruction");
                wanderer.itemDestruction = Particles(wanderer.gameObject, "ItemDestruction");
            });
        }

        // An enemy of a culture (its index in EnemyFolders, or Unknown) with its behaviour, what setup gives it besides.
        static GameObject Enemy<T>(int culture, string name, System.Action<T> setup = null) where T : EnemyBehaviour
        {
            string folder = culture == Unknown ? "Unknown" : EnemyFolders[culture];
            return EnemyPrefab(EnemiesPath + folder + "/" + name, culture == Unknown ? null : EnemyLoot[culture], setup);
        }

        static GameObject EnemyPrefab<T>(string path, string loot, System.Action<T> setup) where T : EnemyBehaviour
        {
            return Prefab.Make(path, go =>
            {
                T behaviour = BuildEnemy(go, loot).AddComponent<T>();
                if (setup != null)
                    setup(behaviour);
            });
        }

        const string EnemiesPath = "Enemies/";

        // A chest enemy, with the sounds its clips call: its bites hit through its hitbox, and it drops what its room's
        // culture gives (Mimic.Start).
        static void ChestEnemy<TSounds>(Mimic mimic) where TSounds : Component
        {
            mimic.gameObject.AddComponent<TSounds>();
            Hitbox(mimic.gameObject);
            mimic.golemItemDrops = new List<ItemDrop> { Loot(EnemyLoot[Golem]) };
            mimic.forestItemDrops = new List<ItemDrop> { Loot(EnemyLoot[Forest]) };
            mimic.desertItemDrops = new List<ItemDrop> { Loot(EnemyLoot[Desert]) };
            mimic.techItemDrops = new List<ItemDrop> { Loot(EnemyLoot[Tesla]) };
            mimic.unknownItemDrops = new List<ItemDrop>();
        }

        // An enemy that flies: over holes, on its own layer.
        static T Flying<T>(T behaviour) where T : EnemyBehaviour
        {
            behaviour.gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
            behaviour.fallInHoles = false;
            return behaviour;
        }

        // An enemy that stays where it stands: hits don't move it.
        static T Still<T>(T behaviour) where T : EnemyBehaviour
        {
            behaviour.isRigidbodyStatic = true;
            behaviour.GetComponent<Rigidbody2D>().isKinematic = true;
            return behaviour;
        }

        static ParticleSystem Particles(GameObject parent, string name)
        {
            return Child(parent, name, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        }

        // The box an enemy hits with.
        static GameObject Hitbox(GameObject enemy)
        {
            return HitArea<BoxCollider2D>(enemy, "Attack").gameObject;
        }

        // An area an enemy hits with: what enters it is reported to the enemy (EnemyAttackCollisionDetection), whose
        // AttackHit hurts the hero.
        static T HitArea<T>(GameObject enemy, string name) where T : Collider2D
        {
            T area = Child(enemy, name, typeof(T)).GetComponent<T>();
            area.isTrigger = true;
            area.gameObject.AddComponent<EnemyAttackCollisionDetection>().gameObjectToAdvise = enemy;
            return area;
        }

        // A ball that hurts what it touches, for the one that makes it.
        static void ElectricBall(GameObject go)
        {
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<CircleCollider2D>().isTrigger = true;
            go.AddComponent<EnemyAttackCollisionDetection>();
        }

        // Lava thrown at a point, which burns there a while.
        static void Lava(GameObject go)
        {
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<CircleCollider2D>().isTrigger = true;
            go.AddComponent<AreaEffect>();
        }

        // A ray drawn as a mesh between two points (its Begin and End), with the collider that its shape gives.
        static T BeamMesh<T>(GameObject go) where T : Component
        {
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<PolygonCollider2D>();
            T mesh = go.AddComponent<T>();
            typeof(T).GetField("Begin").SetValue(mesh, Child(go, "Begin").transform);
            typeof(T).GetField("End").SetValue(mesh, Child(go, "End").transform);
            return mesh;
        }

        /// <summary>
        /// The patrol golem walks the tiles; its lateral beams shoot out across its way (up and down while it walks
        /// sideways, left and right while it walks up or down), its front beam sweeps before it.
        /// </summary>
        static void BuildPatrolGolem(PatrolGolemBehaviour golem)
        {
            GameObject go = golem.gameObject;
            golem.attackPlayerDistance = RoomTileSize * 3;
            golem.upDownSet = new BeamSet { beams = new List<DynamicWaterBeam> { WaterBeam(go, "Up", 90f), WaterBeam(go, "Down", 270f) } };
            golem.leftRightSet = new BeamSet { beams = new List<DynamicWaterBeam> { WaterBeam(go, "Left", 180f), WaterBeam(go, "Right", 0f) } };

            GameObject front = Child(go, "FrontBeam");
            EnergyBeamMesh mesh = BeamMesh<EnergyBeamMesh>(front);
            mesh.secondaryMesh = Child(front, "Secondary", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>();
            mesh.endEffectContainer = Child(front, "EndEffect").transform;
            golem.frontBeam = front.AddComponent<EnergyBeam>();
            golem.frontBeam.mesh = mesh;
            golem.frontBeam.enemy = golem;
            golem.frontBeam.mask = LayerMask.GetMask("LevelBoundary", "RisenObstacle");
        }

        static DynamicWaterBeam WaterBeam(GameObject golem, string name, float angle)
        {
            GameObject go = Child(golem, name);
            WaterMesh mesh = BeamMesh<WaterMesh>(go);
            mesh.polygonCollider = go.GetComponent<PolygonCollider2D>();
            mesh.curveSize = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            DynamicWaterBeam beam = go.AddComponent<DynamicWaterBeam>();
            beam.mesh = mesh;
            beam.startAngle = angle;
            beam.mask = LayerMask.GetMask("LevelBoundary", "RisenObstacle");
            beam.endEffectContainer = Child(go, "EndEffect").transform;
            return beam;
        }
    }
}
