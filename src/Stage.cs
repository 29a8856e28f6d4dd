/*
 * One level's result (ID, score and stars), comparable to another result and convertible to the
 * dictionary shape that PostStagesToBackend uploads.
 */
using System.Collections.Generic;

public class Stage
{
	public Stage(string levelId, int score = 0, int stars = 0)
	{
		LevelId = levelId;
		Score = score;
		Stars = stars;
	}

	public string LevelId{ get; set; }
	public int Score{ get; set; }
	public int Stars{ get; set; }

	public bool IsBetterThan(Stage otherStage)
	{
		// Either field being higher is enough, so Score 900 with 3 stars against Score 1000 with 2
		// stars returns true.
		return Score > otherStage.Score || Stars > otherStage.Stars;
	}

	// {"stage": "3-3", "score": 1000, "stars": 2}
	public Dictionary<string, object> ConvertToJsonFormat()
	{
		// A new dictionary is built on every call, with keys matching the example above.
		Dictionary<string, object> jsonFormat = new Dictionary<string, object>();
		
		jsonFormat["stage"] = LevelId;
		jsonFormat["score"] = Score;
		jsonFormat["stars"] = Stars;
		
		return jsonFormat;
	}

	public override string ToString()
	{
		return string.Format("Level: Level ID:{0}, Score:{1}, Stars:{2}", LevelId, Score, Stars);
	}
}
