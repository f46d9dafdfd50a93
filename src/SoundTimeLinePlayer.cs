using System.Collections.Generic;

/// <summary>
/// Reads dialogue CSVs: each non-empty line is "speaker,voicePath,text", the text running to the
/// end of the line (it may hold commas). The speaker is the one-based head icon number.
/// </summary>
public class SoundTimeLinePlayer
{
    public class TimeLineData
    {
        public int timeLine;
        public string filePath;
        public string text;
    }

    public static readonly SoundTimeLinePlayer Instance = new SoundTimeLinePlayer();

    public IEnumerable<TimeLineData> ReadVoiceData(string csvText)
    {
        foreach (string line in csvText.Split('\n'))
        {
            string trimmed = line.Trim();
            if (trimmed.Length == 0)
            {
                continue;
            }
            string[] parts = trimmed.Split(new[] { ',' }, 3);
            yield return new TimeLineData { timeLine = int.Parse(parts[0]), filePath = parts[1].Trim(), text = parts.Length > 2 ? parts[2].Trim() : "" };
        }
    }
}
