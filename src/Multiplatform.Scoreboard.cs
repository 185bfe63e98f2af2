#if UNITY_SCOREBOARD
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Text;

[System.Serializable]
public struct ScoreQueryResponse
{
    public HighScore[] scores;
    public int page;

    public static ScoreQueryResponse FromJSON(string json)
    {
        return JsonUtility.FromJson<ScoreQueryResponse>(json);
    }
}

public class Scoreboard
{
    public static int PageSize = 8;

    private static string _ContentType = "application/json";
    private static string _ScoreGET = "https://www.scoreboard.example/api/v1/scores/{0}/{1}";
    private static string _PlayerScoreGET = "https://www.scoreboard.example/api/v1/player_scores/{0}";
    private static string _ScorePOST = "https://www.scoreboard.example/api/v1/record";
    private static string _ScoreRESET = "https://www.scoreboard.example/api/v1/reset";
    private static string _ScoreSecret = "YOUR_SCORE_SECRET";

    [System.Serializable]
    private struct JsonScoreSubmit
    {
        public string id;
        public string name;
        public int score;
        public string checksum;
    }

    [System.Serializable]
    private struct JsonScoreReset
    {
        public string id;
        public string checksum;
    }

    public static IEnumerator PostScore(ScoreUI ui, string id, HighScore score)
    {
        var hash = $"{id}.{score.name}.{score.score}.{_ScoreSecret}";
        var text = new StringBuilder();

        using (var sha256 = new SHA256Managed()) {
            foreach (var b in sha256.ComputeHash(Encoding.UTF8.GetBytes(hash))) {
                text.Append($"{b:X2}");
            }
        }

        var data = new JsonScoreSubmit();
        data.id = id;
        data.name = score.name;
        data.score = score.score;
        data.checksum = text.ToString();

        using (var request = UnityWebRequest.Post(_ScorePOST, JsonUtility.ToJson(data), _ContentType))
        {
            yield return request.SendWebRequest();
            switch (request.result)
            {
                case UnityWebRequest.Result.Success:
                {
                    var response = ScoreQueryResponse.FromJSON(request.downloadHandler.text);
                    if (ui != null) {
                        ui.SetInitialScores(response.scores, response.page);
                    }
                    break;
                }
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                case UnityWebRequest.Result.ProtocolError:
                    if (ui != null) {
                        ui.SetInitialFailure();
                    }
                    break;
            }
        }
    }

    public static IEnumerator GetScores(ScoreUI ui, int page, string id)
    {
        var url = string.Format(_ScoreGET, page, id);

        using (var request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            switch (request.result)
            {
                case UnityWebRequest.Result.Success:
                {
                    var response = ScoreQueryResponse.FromJSON(request.downloadHandler.text);
                    ui.SetHighScores(response.scores, -1, page, false);
                    break;
                }
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                case UnityWebRequest.Result.ProtocolError:
                    ui.FailedScoresGlobal();
                    break;
            }
        }
    }

    public static IEnumerator GetPlayerScores(ScoreUI ui, string id)
    {
        var url = string.Format(_PlayerScoreGET, id);

        using (var request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            switch (request.result)
            {
                case UnityWebRequest.Result.Success:
                {
                    var response = ScoreQueryResponse.FromJSON(request.downloadHandler.text);
                    ui.SetHighScores(response.scores, -1, response.page, false);
                    break;
                }
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                case UnityWebRequest.Result.ProtocolError:
                    ui.FailedScoresGlobal();
                    break;
            }
        }
    }

    public static IEnumerator ResetScores(string id)
    {
        var hash = $"{id}.{_ScoreSecret}";
        var text = new StringBuilder();

        using (var sha256 = new SHA256Managed()) {
            foreach (var b in sha256.ComputeHash(Encoding.UTF8.GetBytes(hash))) {
                text.Append($"{b:X2}");
            }
        }

        var data = new JsonScoreReset();
        data.id = id;
        data.checksum = text.ToString();

        using (var request = UnityWebRequest.Post(_ScoreRESET, JsonUtility.ToJson(data), _ContentType))
        {
            yield return request.SendWebRequest();
        }
    }


}
#endif
