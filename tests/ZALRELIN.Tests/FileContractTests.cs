using System;
using System.IO;
using System.Text;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Tests
{
	public class FileContractTests
	{
		[Fact]
		public void FileProviderToFileConsumerCopiesBytesIntoNewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "fct-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string src = Path.Combine(dir, "a.bin");
				byte[] data = new byte[200000];
				new Random(7).NextBytes(data);
				File.WriteAllBytes(src, data);
				string dest = Path.Combine(dir, "sub", "b.bin");

				FileProvider.FromFile(src).CopyTo(FileConsumer.FromFile(dest));

				Assert.Equal(data, File.ReadAllBytes(dest));
				Assert.Equal("bin", IFileProviderHelper.GetFileExtension(new FileProvider(dest)));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void StreamConsumerLeavesNotOwnedStreamOpenAndProviderRereadsFromStart()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				StreamConsumer consumer = new StreamConsumer(ms, false);
				using (Stream w = consumer.Create(FileOptions.None))
				{
					byte[] bytes = Encoding.ASCII.GetBytes("thumbnail");
					w.Write(bytes, 0, bytes.Length);
				}
				Assert.Equal(9, ms.Length);

				ms.Position = 0;
				StreamProvider provider = new StreamProvider(ms, false);
				for (int i = 0; i < 2; i++)
				{
					using (StreamReader r = new StreamReader(provider.OpenRead(FileOptions.None)))
					{
						Assert.Equal("thumbnail", r.ReadToEnd());
					}
				}
				Assert.True(ms.CanRead);
			}
		}

		[Fact]
		public void LocalDirectoryListsFilesForReaders()
		{
			string dir = Path.Combine(Path.GetTempPath(), "fct-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "inner"));
			try
			{
				File.WriteAllText(Path.Combine(dir, "x.log"), "one");
				File.WriteAllText(Path.Combine(dir, "inner", "y.log"), "two");
				int count = 0;
				foreach (IFileInfo file in IDirectoryInfoHelper.GetFiles(new DirectoryInfoProvider(dir)))
				{
					Assert.Equal("x.log", file.Name);
					using (StreamReader r = new StreamReader(((IFileProvider)file).OpenRead(FileOptions.None)))
					{
						Assert.Equal("one", r.ReadToEnd());
					}
					count++;
				}
				Assert.Equal(1, count);

				string copy = Path.Combine(dir, "copy");
				IDirectoryInfoHelper.Copy(Path.Combine(dir, "inner"), copy, true);
				Assert.Equal("two", File.ReadAllText(Path.Combine(copy, "y.log")));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
