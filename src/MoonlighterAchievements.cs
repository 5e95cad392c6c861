/*
 * Builds the game's achievement table and the list of counters that some achievements are measured
 * against, by filling two inherited arrays in the constructor. Each achievement carries an Id, a
 * display Name and Description, an optional StatID and a numeric StatRequirement. Each stat entry
 * carries an Id and an IsGlobal flag. The two arrays are linked only by matching strings: an
 * achievement with a non-empty StatID names the Id of an entry in the stat array. Both arrays are
 * built once per instance, right after the base constructor has run.
 */
using EvsaLin.Platforms;

/// <summary>
/// The class holds no state of its own. Everything it contributes goes into the two members it
/// inherits from AchievementDatabase, so adding, removing or retuning an achievement means editing
/// the literals in the constructor rather than adding members here.
/// </summary>
public class MoonlighterAchievements : AchievementDatabase
{
    /// <summary>
    /// The : base() call runs the parameterless base constructor first, so whatever it does happens
    /// before either array is assigned below. The two assignments then replace whatever the
    /// inherited members held at that point. Each new instance allocates fresh arrays and fresh
    /// Achievement and AchievementStat objects, so instances share no entries with each other.
    /// </summary>
    public MoonlighterAchievements() : base()
    {
        // Entries fall into two shapes. Those with an empty StatID and a StatRequirement of 0 have
        // no counter attached in this table. Counter-driven entries pair a StatID with a
        // threshold. For example, CRAFT_ALL_WEAPONS needs 45 on GENERAL_CRAFTED_WEAPONS, which
        // equals the five per-type crafting entries at 9 each (5 × 9 = 45). So changing one
        // weapon-type count should be checked against the total. MONEY_TREE_ONCE and
        // MONEY_TREE_TIMES both read MONEY_TREE_NUM, at thresholds 1 and 100, so a single counter
        // serves two tiers. Every threshold here is at most 1000000, which is below 2^24, so the
        // float literals hold these whole numbers exactly. Ids and StatIDs are plain strings, so
        // the compiler will not catch a misspelling.
        achievements = new Achievement[]
        {
               new Achievement() {Id = "ALL_ACHIEVEMENTS", Name = "100%", Description = "Complete all achievements", StatID = string.Empty, StatRequirement = 0f },

               new Achievement() {Id = "DEFEAT_GOLEM_BOSS", Name = "Overthrow the king!", Description = "Defeat the Golem King", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "DEFEAT_FOREST_BOSS", Name = "Prune the plant!", Description = "Defeat Carnivurous Mutae", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "DEFEAT_DESERT_BOSS", Name = "Behead the snake!", Description = "Defeat Naja", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "DEFEAT_TECH_BOSS", Name = "Unplug the energy!", Description = "Defeat Energy Flux", StatID = string.Empty, StatRequirement = 0f },

               new Achievement() {Id = "PERFECT_GOLEM_BOSS", Name = "Perfect Golem King", Description = "Perfect the Golem King", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "PERFECT_FOREST_BOSS", Name = "Perfect Carnivurous Mutae", Description = "Perfect Carnivurous Mutae", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "PERFECT_DESERT_BOSS", Name = "Perfect Naja", Description = "Perfect Naja", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "PERFECT_TECH_BOSS", Name = "Perfect Energy Flux", Description = "Perfect Energy Flux", StatID = string.Empty, StatRequirement = 0f },

               new Achievement() {Id = "ALL_CRAZY_PETE_NOTES", Name = "Archeologist", Description = "Read All Crazy Pete Notes", StatID = "CRAZY_PETE_READ_NOTES", StatRequirement = 12f },
               new Achievement() {Id = "BEAT_GAME_UNDER_TIME", Name = "Gotta go fast!", Description = "Beat Game Under X time", StatID = string.Empty, StatRequirement = 0f },

               new Achievement() {Id = "CRAFT_ALL_WEAPONS", Name = "Weaponmaster", Description = "Craft All Weapons", StatID = "GENERAL_CRAFTED_WEAPONS", StatRequirement = 45f },
               new Achievement() {Id = "CRAFT_ALL_SHORT_SWORDS", Name = "Balanced Warrior", Description = "Craft All Short Swords", StatID = "CRAFTED_SHORT_SWORDS", StatRequirement = 9f },
               new Achievement() {Id = "CRAFT_ALL_BIG_SWORDS", Name = "Heavy Warrior", Description = "Craft All Big Swords", StatID = "CRAFTED_BIG_SWORD", StatRequirement = 9f },
               new Achievement() {Id = "CRAFT_ALL_GLOVES", Name = "Berserk Warrior", Description = "Craft All Gloves", StatID = "CRAFTED_GLOVES", StatRequirement = 9f },
               new Achievement() {Id = "CRAFT_ALL_SPEARS", Name = "Piercing Warrior", Description = "Craft All Spears", StatID = "CRAFTED_SPEARS", StatRequirement = 9f },
               new Achievement() {Id = "CRAFT_ALL_BOWS", Name = "Distant Warrior", Description = "Craft All Bows", StatID = "CRAFTED_BOWS", StatRequirement = 9f },

               new Achievement() {Id = "KILL_BOSSES_BROOM", Name = "Janitor", Description = "Kill all bosses with the broom (last hit)", StatID = "BOSSES_KILLED_BROOM", StatRequirement = 4f },

               new Achievement() {Id = "COMPLETE_NOTEBOOK", Name = "Scribe", Description = "Complete the Notebook", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "KILL_A_LOT_OF_ENEMIES", Name = "Savage!", Description = "Kill a total of 10000 enemies", StatID = "ENEMIES_KILLED", StatRequirement = 10000f },
               new Achievement() {Id = "COMPLETE_GAME_UNDER_DEATHS", Name = "Careful Merchant", Description = "Complete the game under 40 deaths", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "FINISH_GAME", Name = "Hero or Merchant?", Description = "Finish the game", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "GOLD_QUANTITY_I", Name = "Saver", Description = "Have a quantity of gold bigger than 5000", StatID = string.Empty, StatRequirement = 5000f },
               new Achievement() {Id = "GOLD_QUANTITY_II", Name = "Saver+", Description = "Have a quantity of gold bigger than 50000", StatID = string.Empty, StatRequirement = 50000f },
               new Achievement() {Id = "GOLD_QUANTITY_III", Name = "Saver++", Description = "Have a quantity of gold bigger than 100000", StatID = string.Empty, StatRequirement = 100000f },
               new Achievement() {Id = "GOLD_QUANTITY_IV", Name = "Greedy", Description = "Have a quantity of gold bigger than 1000000", StatID = string.Empty, StatRequirement = 1000000f },
               new Achievement() {Id = "SHOP_SECOND_VERSION", Name = "First Investment", Description = "Upgrade your shop to the second version", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "SHOP_THIRD_VERSION", Name = "Expansion", Description = "Upgrade your shop to the third version", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "SHOP_FOURTH_VERSION", Name = "Luxury", Description = "Upgrade your shop to the fourth version", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "SHOP_LAST_VERSION", Name = "Emporium", Description = "Upgrade your shop to the last version", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "ALL_TOWN_BOARD_IMPROVEMENTS", Name = "Rynoka's Major!", Description = "Buy all improvements in the Town Board", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "DEATH_INVENTORY_FULL", Name = "There is no avarice without penalty", Description = "Die with the inventory full of items", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "EMBLEM_BEFORE_BOSS", Name = "Going for supplies...", Description = "Use the Emblem in the room before the boss room", StatID = string.Empty, StatRequirement = 0f },

               new Achievement() {Id = "BUY_ITEMS_RIVAL", Name = "Wastefull Merchant", Description = "Buy more than 10 items on Le Retalier", StatID = "NUM_ITEMS_RETAILER_BOUGHT", StatRequirement = 10f },
               new Achievement() {Id = "GOLEM_THIRD_FLOOR_TIMES", Name = "Golem Apasionate", Description = "Arrive to the third floor of the Golem Dungeon 10 times", StatID = "GOLEM_THIRD_FLOOR_NUM", StatRequirement = 10f },
               new Achievement() {Id = "FOREST_THIRD_FLOOR_TIMES", Name = "Forest Apasionate", Description = "Arrive to the third floor of the Forest Dungeon 10 times", StatID = "FOREST_THIRD_FLOOR_NUM", StatRequirement = 10f },
               new Achievement() {Id = "DESERT_THIRD_FLOOR_TIMES", Name = "Desert Apasionate", Description = "Arrive to the third floor of the Desert Dungeon 10 times", StatID = "DESERT_THIRD_FLOOR_NUM", StatRequirement = 10f },
               new Achievement() {Id = "TECH_THIRD_FLOOR_TIMES", Name = "Tech Apasionate", Description = "Arrive to the third floor of the Tech Dungeon 10 times", StatID = "TECH_THIRD_FLOOR_NUM", StatRequirement = 10f },
               new Achievement() {Id = "EARN_MONEY_BANKER_TIMES", Name = "It takes a thief to catch a thief", Description = "Earn money from the Banker 5 times.", StatID = "EARN_MONEY_BANKER_NUM", StatRequirement = 5f },
               new Achievement() {Id = "ALL_DECORATIVE_ITEMS", Name = "Decorative Mind", Description = "Buy all decorative Items", StatID = string.Empty, StatRequirement = 0f },
               new Achievement() {Id = "3_WAVES_SECRET_ROOM", Name = "Horde Mode", Description = "Defeat three Waves of enemies in a Wave room", StatID = string.Empty, StatRequirement = 0f },

               new Achievement() {Id = "FIND_SECRET_ROOM_TIMES", Name = "No Secrets", Description = "Find a secret room 10 times", StatID = "SECRET_ROOM_FOUND_NUM", StatRequirement = 10f },
               new Achievement() {Id = "WITCH_SLIME_HIT_TIMES", Name = "Slime Protection Service", Description = "Hit the slime of the Witch 42 times", StatID = "WITCH_SLIME_HIT_NUM", StatRequirement = 42f },
               new Achievement() {Id = "MONEY_TREE_ONCE", Name = "Does it grow on the trees?!?", Description = "Get money from a tree once", StatID = "MONEY_TREE_NUM", StatRequirement = 1f },
               new Achievement() {Id = "MONEY_TREE_TIMES", Name = "Really?!?", Description = "Earn money from trees 100 times", StatID = "MONEY_TREE_NUM", StatRequirement = 100f },
               new Achievement() {Id = "EARN_POTIONS_BREAKABLES", Name = "Sanitary System", Description = "Take potions from breakables 20 times", StatID = "POTIONS_BREAKABLE_NUM", StatRequirement = 20f },
               new Achievement() {Id = "KILL_GOLEM_ENEMIES_TIMES", Name = "Rage against the Golems", Description = "Kill Golem Enemies 1000 Times", StatID = "GOLEM_ENEMIES_KILLED_NUM", StatRequirement = 1000f },
               new Achievement() {Id = "KILL_FOREST_ENEMIES_TIMES", Name = "Rage against the Forest", Description = "Kill Forest Enemies 1000 Times", StatID = "FOREST_ENEMIES_KILLED_NUM", StatRequirement = 1000f },
               new Achievement() {Id = "KILL_DESERT_ENEMIES_TIMES", Name = "Rage against the Desert", Description = "Kill Desert Enemies 1000 Times", StatID = "DESERT_ENEMIES_KILLED_NUM", StatRequirement = 1000f },
               new Achievement() {Id = "KILL_TECH_ENEMIES_TIMES", Name = "Rage against the Machinery", Description = "Kill Tech Enemies 1000 Times", StatID = "TECH_ENEMIES_KILLED_NUM", StatRequirement = 1000f },
               new Achievement() {Id = "KILL_BUGS_TIMES", Name = "Exterminator", Description = "Kill 100 bugs", StatID = "BUG_KILLED_NUM", StatRequirement = 100f },

               new Achievement() {Id = "VISITORS_RUN_TIMES", Name = "Distracted Merchant", Description = "Make 20 visitors abandon your shop", StatID = "VISITORS_OUT_NUM", StatRequirement = 20f },
               new Achievement() {Id = "SELL_ITEMS_OVERPRICED_TIMES", Name = "Evil Merchant", Description = "Sell 20 items slightly overpriced", StatID = "ITEMS_OVERPRICED_SELL_NUM", StatRequirement = 20f },
               new Achievement() {Id = "SELL_ITEMS_PERFECT_TIMES", Name = "Good Merchant", Description = "Sell 20 items for the perfect price", StatID = "ITEMS_PERFECT_SELL_NUM", StatRequirement = 20f },
               new Achievement() {Id = "SELL_ITEMS_CHEAP_TIMES", Name = "Naive Merchant", Description = "Sell 40 items really cheap", StatID = "ITEMS_CHEAP_SELL_NUM", StatRequirement = 40f },
               new Achievement() {Id = "SELL_ITEMS_EXPENSIVE_TIMES", Name = "Scammer", Description = "Receive 60 really expensive valorations", StatID = "ITEMS_HIGH_PRICE_SELL_NUM", StatRequirement = 60f },
               new Achievement() {Id = "CRAZY_PETE_SPECIAL_PLACE", Name = "Special Place", Description = "Arrive at Crazy Pete special place", StatID = string.Empty, StatRequirement = 0f },
        };

        // Every non-empty StatID in the achievement array appears here with identical spelling.
        // For example, CRAFTED_BIG_SWORD, in the singular, is the stat that CRAFT_ALL_BIG_SWORDS
        // points at, while the other crafting stats use plural names. A new counter-driven
        // achievement therefore needs a matching entry here, copied character for character.
        // IsGlobal is chosen per stat: the notes and crafting counters use false, and most of the
        // dungeon, shop and kill counters use true. A new stat needs that choice made explicitly,
        // because this file gives no default.
        achievementStats = new AchievementStat[]
        {
              new AchievementStat(){ Id = "CRAZY_PETE_READ_NOTES", IsGlobal = false },

              new AchievementStat(){ Id = "GENERAL_CRAFTED_WEAPONS", IsGlobal = false },
              new AchievementStat(){ Id = "CRAFTED_SHORT_SWORDS", IsGlobal = false },
              new AchievementStat(){ Id = "CRAFTED_BIG_SWORD", IsGlobal = false },
              new AchievementStat(){ Id = "CRAFTED_GLOVES", IsGlobal = false },
              new AchievementStat(){ Id = "CRAFTED_SPEARS", IsGlobal = false },
              new AchievementStat(){ Id = "CRAFTED_BOWS", IsGlobal = false },

              new AchievementStat(){ Id = "BOSSES_KILLED_BROOM", IsGlobal = true },

              new AchievementStat(){ Id = "ENEMIES_KILLED", IsGlobal = true },
              new AchievementStat(){ Id = "FINISH_GAME", IsGlobal = false },
              new AchievementStat(){ Id = "GOLD", IsGlobal = false },

              new AchievementStat(){ Id = "NUM_ITEMS_RETAILER_BOUGHT", IsGlobal = true },
              new AchievementStat(){ Id = "GOLEM_THIRD_FLOOR_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "FOREST_THIRD_FLOOR_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "DESERT_THIRD_FLOOR_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "TECH_THIRD_FLOOR_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "EARN_MONEY_BANKER_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "SECRET_ROOM_FOUND_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "WITCH_SLIME_HIT_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "MONEY_TREE_NUM", IsGlobal = true },

              new AchievementStat(){ Id = "MONEY_TREE_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "POTIONS_BREAKABLE_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "GOLEM_ENEMIES_KILLED_NUM", IsGlobal = false },
              new AchievementStat(){ Id = "FOREST_ENEMIES_KILLED_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "DESERT_ENEMIES_KILLED_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "TECH_ENEMIES_KILLED_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "BUG_KILLED_NUM", IsGlobal = true },

              new AchievementStat(){ Id = "VISITORS_OUT_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "ITEMS_OVERPRICED_SELL_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "ITEMS_PERFECT_SELL_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "ITEMS_CHEAP_SELL_NUM", IsGlobal = true },
              new AchievementStat(){ Id = "ITEMS_HIGH_PRICE_SELL_NUM", IsGlobal = true },

              new AchievementStat(){ Id = "DESERT_ENEMIES_KILLED_NUM", IsGlobal = true },
        };
    }
}
