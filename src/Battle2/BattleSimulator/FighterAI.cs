namespace Tornelia.Questland.Battle2.BattleSimulator
{
    /// <summary>
    /// How a fighter chooses its actions; FighterAIParser maps the JSON "ai" names to these.
    /// </summary>
    public enum FighterAI
    {
        mob_boss,
        mob_boss_battle_event_warrior,
        mob_boss_battle_event_mage,
        mob_campaign,
        mob_campaign_boss,
        player_attacker,
        player_defender,
        player_campaign
    }

    /// <summary>
    /// What a fighter gains while a minion of its team is alive.
    /// </summary>
    public enum MinionModifier
    {
        none,
        fireball_melee,
        immune,
        heal_by
    }
}
