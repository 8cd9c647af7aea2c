/*
 * Exposes a promotions configuration section with two child collections, goals and rewards, each
 * read through its own typed getter that casts the stored value to the matching collection type.
 */
using System.Configuration;

namespace TelleNo.Config
{
    public class PromotionsSection : ConfigurationSection
    {
        static ConfigurationProperty _goals;
        static ConfigurationProperty _rewards;
        static ConfigurationPropertyCollection _properties;

        /// <summary>
        /// Each construction builds fresh property objects and stores them in the shared static
        /// fields, so every instance uses the ones made most recently.
        /// </summary>
        public PromotionsSection()
        {
            _goals = new ConfigurationProperty("goals", typeof(GoalsElementCollection));
            _rewards = new ConfigurationProperty("rewards", typeof(RewardsElementCollection));
            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_goals);
            _properties.Add(_rewards);
        }

        [ConfigurationProperty("goals")]
        public GoalsElementCollection Goals
        {
            get
            {
                return (GoalsElementCollection)base[_goals];
            }
        }

        [ConfigurationProperty("rewards")]
        public RewardsElementCollection Rewards
        {
            get
            {
                return (RewardsElementCollection)base[_rewards];
            }
        }
    }
}
