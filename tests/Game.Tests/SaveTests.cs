/*
 * Each test runs the game in TestGame.InNewWorld. The worlds of one test are linked only by the
 * device folder passed to TestGame.Boot and by the rows kept on TestGame.Server. The first two
 * tests drive the whole game and then inspect the files and cloud rows it leaves behind. The last
 * two call SaveGame.Deserialize and ZCompression directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Facebook.Unity;
using StandIn;
using Xunit;

/// <summary>
/// The player's save: WelmeRa.PlayerPrefs written by SaveGame in format 57 to the device, the cloud copy, and
/// ZCompression.
/// </summary>
public class SaveTests
{
	/// <summary>
	/// Gives each test its own folder name under the temp directory, made unique by a new GUID, so
	/// save files from different tests do not mix. Nothing here creates or deletes the folder.
	/// </summary>
	static string NewDevice()
	{
		return Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
	}

	/// <summary>
	/// Read on every use, so inside each new world it gives the progress of the Game booted there.
	/// </summary>
	static ProgressTracking Progress { get { return Game.Get.progressTracking; } }

	/// <summary>
	/// The cloud copy of the Facebook stand-in user, as the game's cloud save keeps it.
	/// </summary>
	static Dictionary<string, object>[] CloudRows()
	{
		return TestGame.Server.Parse.Rows("UserData").ToArray().Where(r => (r["fbid"] as string) == FacebookStandIn.UserId).ToArray();
	}

	[Fact]
	public void ProgressIsSavedOnTheDeviceAndInTheCloudAndReadBack()
	{
		string device = NewDevice();
		// Clears the user's rows from earlier runs, so the Assert.Single at the end counts only
		// rows made here.
		TestGame.Server.Parse.Rows("UserData").RemoveAll(r => (r["fbid"] as string) == FacebookStandIn.UserId);
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot(device);
			Assert.Equal(-1, Progress.lastCompletedLevelIndex);
			TestGame.Tap("FacebookButton");
			Assert.True(TestGame.RunUntil(() => CParseWrapper.IsLoggedIn, 10f), "the cloud save did not log in");
			// The first level won with 3 stars, as the end of its round books it.
			Progress.LevelOver(0, true, 3, 1500);
			// The cloud row keeps its data as JSON text, and the wait looks for the star count
			// written as the quoted string "3".
			Assert.True(TestGame.RunUntil(() => CloudRows().Any(r => ((string)r["data"]).Contains("\"StarCountPerLevel\":\"3\"")), 10f), "the progress did not reach the cloud");
			EngineHost.Quit();
		});
		// The same device, started again, reads its save files.
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot(device);
			Assert.Equal(0, Progress.lastCompletedLevelIndex);
			Assert.Equal(3, Progress.GetLevel(0).stars);
			Assert.Equal(1500, Progress.GetLevel(0).highScore);
			// The count is 2 because this is the second boot on the same folder.
			Assert.Equal(2, LocalSaveData.getInt("AppLaunchedCount"));
			Assert.All(Directory.GetFiles(device, "PlayerPrefs*.dat"), f => Assert.Equal(57, File.ReadAllBytes(f)[0]));
		});
		// Another device takes the cloud's copy when the player connects there.
		TestGame.InNewWorld(() =>
		{
			// No folder is given here, so progress starts at -1 until the Facebook login brings in
			// the cloud copy.
			TestGame.Boot();
			Assert.Equal(-1, Progress.lastCompletedLevelIndex);
			TestGame.Tap("FacebookButton");
			Assert.True(TestGame.RunUntil(() => Progress.lastCompletedLevelIndex == 0, 10f), "the cloud's progress was not taken");
			Assert.Equal(3, Progress.GetLevel(0).stars);
			// Taking the cloud's copy must not add a second row for the same user.
			Assert.Single(CloudRows());
		});
	}

	[Fact]
	public void ASaveFileFailingItsChecksumIsRefusedAndReportedAndTheOtherCopyIsLoaded()
	{
		string device = NewDevice();
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot(device);
			Progress.LevelOver(0, true, 1, 500);
			// Saved at most once a second, each time to the other of the two files.
			TestGame.Run(2f);
			EngineHost.Quit();
		});
		// Takes the file written last, so the damaged copy is the more recent of the two.
		string newest = Directory.GetFiles(device, "PlayerPrefs*.dat").OrderBy(File.GetLastWriteTimeUtc).Last();
		byte[] data = File.ReadAllBytes(newest);
		// XOR with 0xFF inverts every bit of one byte in the middle. For a 100-byte file, that is
		// byte 50.
		data[data.Length / 2] ^= 0xFF;
		File.WriteAllBytes(newest, data);
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot(device);
			// Level index 0 is still loaded, from the undamaged copy.
			Assert.Equal(0, Progress.lastCompletedLevelIndex);
			Assert.True(TestGame.RunUntil(() => TestGame.Server.Log.Entries.ToArray().Any(e => e.Kind == "error" && e.Field("logName") == typeof(ZSplunk).FullName
				&& e.Field("message").Contains("\"type\":\"checksum\"")), 10f), "the refused save was not reported");
		});
		// Passes if the damaged file is gone or now holds different bytes.
		Assert.False(File.Exists(newest) && File.ReadAllBytes(newest).SequenceEqual(data), "the refused file was kept");
	}

	/// <summary>
	/// The three cases are no data, only the format byte 57, and the unknown first byte 9. Each
	/// gives its error text and leaves the table empty.
	/// </summary>
	[Theory]
	[InlineData(null, "No data!")]
	[InlineData(new byte[] { 57 }, "Data too short!")]
	[InlineData(new byte[] { 9, 1, 2, 3 }, "Unknown format: 9")]
	public void SaveDataItCannotReadIsRefused(byte[] data, string error) => TestGame.InNewWorld(() =>
	{
		SaveGameFormat57.Setup();
		Hashtable values = new Hashtable();
		Assert.Equal(error, SaveGame.Deserialize(values, data));
		Assert.Empty(values);
	});

	[Theory]
	[InlineData(ZCompression.ECompressionMethod.eSnappy)]
	[InlineData(ZCompression.ECompressionMethod.eLZ4)]
	[InlineData(ZCompression.ECompressionMethod.eLZ4HC)]
	[InlineData(ZCompression.ECompressionMethod.eZip)]
	[InlineData(ZCompression.ECompressionMethod.eUncompressed)]
	public void ZCompressionRoundTripsDataThroughEachMethod(ZCompression.ECompressionMethod method) => TestGame.InNewWorld(() =>
	{
		// Builds 400 short, repetitive JSON records; for example, i = 5 gives
		// {"level":5,"stars":1}. Every compressing method must shrink this to under half its size.
		byte[] source = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Range(0, 400).Select(i => "{\"level\":" + i + ",\"stars\":" + i % 4 + "}")));
		int size;
		byte[] packed = ZCompression.Compress(source, method, out size);

		// The packed output opens with two header bytes: ZCompression's version and the method as
		// a byte.
		Assert.Equal(ZCompression.ms_nVersion, packed[0]);
		Assert.Equal((byte)method, packed[1]);
		if (method != ZCompression.ECompressionMethod.eUncompressed)
			Assert.True(size < source.Length / 2, "not compressed: " + size);
		// Decompress takes the packed bytes and the size given by Compress, and must return the
		// source byte for byte.
		Assert.Equal(source, ZCompression.Decompress(packed, size));
	});
}
