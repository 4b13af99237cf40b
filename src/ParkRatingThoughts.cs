/*
 * Supplies random guest remarks about park cleanliness and prices. Each getter picks one sentence
 * from its fixed pool with equal odds and returns what I18N.GetString gives back for that English
 * sentence. The class is abstract and holds only static members, so it is used through its type
 * and never instantiated.
 */
using UnityEngine;

public abstract class ParkRatingThoughts
{
    /// <summary>
    /// The declared size must equal the number of listed sentences or the code will not compile, so
    /// adding or removing a line means changing the 8 as well.
    /// </summary>
    private static string[] cleanParkThoughts = new string[8]
    {
        "It's a really clean park!",
        "The park is amazingly clean.",
        "Everything is really clean.",
        "There's not much trash, it's really nice.",
        "The janitors are doing a really good job keeping everything clean.",
        "I'm really impressed how tidy this park is.",
        "One of my favorite things is how tidy everything is.",
        "Everything's neat and tidy! That's great."
    };

    private static string[] dirtyParkThoughts = new string[8]
    {
        "The park is disgustingly dirty.",
        "Everything is super dirty, it's disgusting.",
        "There's trash everywhere!", 
        "Having to wade through piles of trash is really disgusting.",
        "I didn't like how dirty everything is, there's so much trash.",
        "They really need to do something about the trash everywhere.",
        "Can't they do something about all the trash? It's a shame.",
        "This park is really filthy, urgh."
    };

    private static string[] goodPricesThoughts = new string[8]
    {
        "You really get a lot for your money.",
        "The prices are super low.",
        "Absolutely worth the money!",
        "The prices are so low, can they even make a profit with this park?",
        "I can't believe how affordable everything is.",
        "Well, they offered a lot considering the prices.",
        "I wouldn't even mind paying a bit more!",
        "I surely would pay more for what they're offering!"
    };

    /// <summary>
    /// This pool has eleven entries, so each bad-price remark comes up about one time in eleven,
    /// against one in eight for the other pools.
    /// </summary>
    private static string[] badPricesThoughts = new string[11]
    {
        "I'm not sure if the prices are really worth it.",
        "It might be a nice park, but the prices are horrible.",
        "What a rip-off.",
        "The prices are too damn high!",
        "The prices should really be lower.",
        "I don't think it's really worth the money.",
        "The prices are insane.",
        "Everything costs so much!",
        "I'm not satisfied with how expensive everything is.",
        "They should reconsider their prices.",
        "I'll have to save some money before I can afford my next trip..."
    };
    
    /// <summary>
    /// The int overload of Random.Range leaves out its upper bound, so a length of 8 gives indices
    /// 0 to 7 and never runs past the end. Because the bound is read from Length, resizing a pool
    /// needs no change here.
    /// </summary>
    public static string getCleanParkThought()
    {
        return I18N.GetString(ParkRatingThoughts.cleanParkThoughts[Random.Range(0, ParkRatingThoughts.cleanParkThoughts.Length)]);
    }

    public static string getDirtyParkThought()
    {
        return I18N.GetString(ParkRatingThoughts.dirtyParkThoughts[Random.Range(0, ParkRatingThoughts.dirtyParkThoughts.Length)]);
    }

    public static string getGoodPricesThought()
    {
        return I18N.GetString(ParkRatingThoughts.goodPricesThoughts[Random.Range(0, ParkRatingThoughts.goodPricesThoughts.Length)]);
    }

    public static string getBadPricesThought()
    {
        return I18N.GetString(ParkRatingThoughts.badPricesThoughts[Random.Range(0, ParkRatingThoughts.badPricesThoughts.Length)]);
    }
}
