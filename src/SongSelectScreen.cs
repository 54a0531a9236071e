/*
 * Runs the song-picking menus on a stack of child screens, with a first list leading to built-in
 * demo songs or the player's own music, and both paths ending in SongSelected. The own-music path
 * picks a media source, reads its songs on a worker thread behind a waiting screen, then lists
 * them while a second thread fills in artist names. The threads share a static queue and
 * dictionary locked on the queue, the continueArtistLookup flag, and the _artistLookupThread
 * reference, whose return to null signals that work is done. Picking a library song stops the
 * lookup and shows a loading screen that raises SongSelected once that thread finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.UI;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using DRARAVAN.Timers;
using DRARAVAN.Audio;

using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Media;

namespace DRARAVAN.AvatarSuperstar
{
	public class SongSelectScreen : ScreenGroup
	{
		#region demoitems enum
		/// <summary>
		/// Tags for the two entries in the first list; the click handler casts e.Tag back to this
		/// type to choose the next screen.
		/// </summary>
		enum DemoItems
		{
			Demo,Custom
		}
		#endregion
		#region screens
		/// <summary>
		/// Shown while the chosen library song's remaining data loads; its Updating handler waits
		/// for the lookup thread to finish before raising SongSelected.
		/// </summary>
		Screen _loadingSongScreen;
		/// <summary>
		/// Shown while AddSongsThread reads the chosen source's songs; that thread pops it when the
		/// song list is ready.
		/// </summary>
		Screen _retreiveMediaScreen;
		/// <summary>
		/// First screen of the group, pushed by the constructor; its two entries lead to the demo
		/// list or the source list.
		/// </summary>
		LongListScreen _demoSelectScreen;
		LongListScreen _demoSongsScreen;
		/// <summary>
		/// Holds one entry per media source found at construction, each tagged with its
		/// MediaSource.
		/// </summary>
		LongListScreen _sourceSelectScreen;
		/// <summary>
		/// Holds one SongSelectMenuSongItem per song of the current library; it is cleared only
		/// when a library with a different source name is chosen.
		/// </summary>
		LongListScreen _songSelectScreen;
		#endregion		
		#region fields
		/// <summary>
		/// Raw songs read by AddSongsThread, turned into menu items by FillSongs.
		/// </summary>
		List<Song> _songs = new List<Song>();
		/// <summary>
		/// Library of the last chosen source; its source name decides whether the song list must be
		/// rebuilt.
		/// </summary>
		MediaLibrary _mediaLib;
		Thread _songsThread;				//get's the songs
		/// <summary>
		/// Null whenever no lookup is running. The loading screen polls for null, and a running
		/// thread leaves its loop once this no longer refers to it.
		/// </summary>
		Thread _artistLookupThread;
		SpriteFont _largeFont;
		SpriteFont _medFont;
		SpriteFont _smallFont;
		/// <summary>
		/// Set when a library song is clicked; the lookup thread loads this item's full data before
		/// it reports done.
		/// </summary>
		public SongSelectMenuSongItem _selectedItem;
		/// <summary>
		/// Kept so the first list's draw handler can gray it out in trial mode.
		/// </summary>
		SongSelectMenuTextItem customItem;
		/// <summary>
		/// Created lazily on the first draw, since the device only arrives with the draw arguments;
		/// the four heading handlers share it.
		/// </summary>
		SpriteBatch SpriteBatch;
		/// <summary>
		/// Separate lazily created batch used by the two waiting screens.
		/// </summary>
		SpriteBatch drawTextBatch;
		/// <summary>
		/// Reads from the first list but writes to all four list screens, so every menu plays the
		/// same sound.
		/// </summary>
		public string ClickSound
		{
			get
			{
				return _demoSelectScreen.ClickSound;
			}
			set
			{
				_demoSelectScreen.ClickSound = value;
				_sourceSelectScreen.ClickSound = value;
				_songSelectScreen.ClickSound = value;
				_demoSongsScreen.ClickSound = value;
			}
		}
		/// <summary>
		/// Shared across the four list screens in the same way as ClickSound.
		/// </summary>
		public string SelectSound
		{
			get
			{
				return _demoSelectScreen.SelectSound;
			}
			set
			{
				_demoSelectScreen.SelectSound = value;
				_sourceSelectScreen.SelectSound = value;
				_songSelectScreen.SelectSound = value;
				_demoSongsScreen.SelectSound = value;
			}
		}
		/// <summary>
		/// Valid only while the source list has a selected item; the cast relies on the MediaSource
		/// tags set in the constructor.
		/// </summary>
		public MediaSource SelectedSource
		{
			get
			{
				return ((MediaSource)_sourceSelectScreen.SelectedItem.Tag);
			}
		}
		#endregion
		#region events
		public event EventHandler<SelectedEventArgs> BackClicked;
		/// <summary>
		/// Hook for subclasses, run before BackClicked is raised.
		/// </summary>
		protected virtual void OnBack()
		{
		}
		/// <summary>
		/// Leaves the whole group; the event is raised with null arguments, so handlers must not
		/// read them.
		/// </summary>
		public void Back()
		{
			OnBack();
			if (BackClicked != null)
			{
				BackClicked(this, null);
			}
		}
		#endregion

		/// <summary>
		/// Builds every child screen and its entries up front and hooks their events. Media sources
		/// are queried only here, so the source list stays fixed for the life of this screen.
		/// </summary>
		public SongSelectScreen(SpriteFont largeFont, SpriteFont medFont, SpriteFont smallFont, bool drawBehind)
			: base(drawBehind)
		{
			_largeFont = largeFont;
			_medFont = medFont;
			_smallFont = smallFont;

			//create screens
			_demoSongsScreen = new LongListScreen(false);
			_demoSelectScreen = new LongListScreen(false);
			_sourceSelectScreen = new LongListScreen(false);
			_songSelectScreen = new LongListScreen(false);

			// Each list screen draws its heading and sets its list area in a draw handler; the
			// song list does this after drawing, and that handler also starts the lookup thread.
			_demoSongsScreen.BeforeDraw += new EventHandler<DRARAVAN.Drawing.DrawEventArgs>(_demoSongsScreen_BeforeDraw);
			_sourceSelectScreen.BeforeDraw += new EventHandler<DRARAVAN.Drawing.DrawEventArgs>(_sourceSelectScreen_BeforeDraw);
			_songSelectScreen.BeforeDraw += new EventHandler<DRARAVAN.Drawing.DrawEventArgs>(_songSelectScreen_BeforeDraw);
			_songSelectScreen.AfterDraw += new EventHandler<DRARAVAN.Drawing.DrawEventArgs>(_songSelectScreen_AfterDraw);

			_loadingSongScreen = new Screen(true, false);
			_retreiveMediaScreen = new Screen(true, false);

			_loadingSongScreen.Updating += new EventHandler<UpdateEventArgs>(_loadingSongScreen_Updating);
			_loadingSongScreen.AfterDraw += new EventHandler<DrawEventArgs>(_loadingSongScreen_AfterDraw);
			_retreiveMediaScreen.AfterDraw += new EventHandler<DrawEventArgs>(_retreiveMediaScreen_AfterDraw);

			// "My Music" is the Custom choice, which trial mode grays out and blocks.
			customItem = new SongSelectMenuTextItem(_largeFont, _medFont, "My Music", DemoItems.Custom);
			_demoSelectScreen.MenuItems.Add(customItem);
			_demoSelectScreen.MenuItems.Add(new SongSelectMenuTextItem(_largeFont, _medFont, "Demo Music", DemoItems.Demo));
			//fillup the screens with other options. - fill each at start time, and when a new medialibrary is selected, fill songs


			IList<MediaSource> sources =	Microsoft.Xna.Framework.Media.MediaSource.GetAvailableMediaSources();
			foreach (MediaSource source in sources)
			{
				_sourceSelectScreen.MenuItems.Add(new SongSelectMenuTextItem(_largeFont, _medFont, source.Name,source));
			}

			// Demo entries are tagged with SoundManagerSong objects, which the demo click handler
			// passes on as SuperstarSong.
			SoundManagerSong song = new SoundManagerSong("HipHopSong", "Lil Sp@rk", "Chillin in da Club Feat DJ Nova", "Avatar Superstar Original Soundtrack");
			_demoSongsScreen.MenuItems.Add(new SongSelectMenuTextItem(_largeFont, _medFont, song.SongName, song));

			song = new SoundManagerSong("PopSong", "Alkia", "Baby Your Mine", "Avatar Superstar Original Soundtrack");
			_demoSongsScreen.MenuItems.Add(new SongSelectMenuTextItem(_largeFont, _medFont, song.SongName, song));

			song = new SoundManagerSong("RockSong", "Soulful Widow And The Euphoria", "Passionate Sorrow", "Avatar Superstar Original Soundtrack");
			_demoSongsScreen.MenuItems.Add(new SongSelectMenuTextItem(_largeFont, _medFont, song.SongName, song));

			song = new SoundManagerSong("balladSong", "Men Of Honor", "My Arms Are Open", "Avatar Superstar Original Soundtrack");
			_demoSongsScreen.MenuItems.Add(new SongSelectMenuTextItem(_largeFont, _medFont, song.SongName, song));


			//hook menu click events
			_sourceSelectScreen.Clicked += new EventHandler<SelectedEventArgs>(_sourceSelectScreen_Clicked);
			_songSelectScreen.Clicked += new EventHandler<SelectedEventArgs>(_songSelectScreen_Clicked);
			_demoSelectScreen.Clicked += new EventHandler<SelectedEventArgs>(_demoSelectScreen_Clicked);
			_demoSongsScreen.Clicked += new EventHandler<SelectedEventArgs>(_demoSongsScreen_Clicked);

			_sourceSelectScreen.BackClicked += new EventHandler<SelectedEventArgs>(_sourceSelectScreen_BackClicked);
			_songSelectScreen.BackClicked += new EventHandler<SelectedEventArgs>(_songSelectScreen_BackClicked);
			_demoSelectScreen.BackClicked += new EventHandler<SelectedEventArgs>(_demoSelectScreen_BackClicked);
			_demoSongsScreen.BackClicked += new EventHandler<SelectedEventArgs>(_demoSongsScreen_BackClicked);

			_demoSelectScreen.BeforeDraw += new EventHandler<DrawEventArgs>(_demoSelectScreen_BeforeDraw);
			//fire it up
			PushScreen(_demoSelectScreen);
		}

		/// <summary>
		/// Runs each update while the loading screen is on top. The lookup thread sets
		/// _artistLookupThread to null only after loading _selectedItem's data, so null means the
		/// song is ready; the handler then pops the loading screen and wraps the selected library
		/// Song in a MediaPlayerSong.
		/// </summary>
		void _loadingSongScreen_Updating(object sender, UpdateEventArgs e)
		{
			//check if the artist thread is done, if so, pop back
			//hacky
			if (_artistLookupThread == null)
			{
				PopScreen();
				//start the song!
				MediaPlayerSong s = new MediaPlayerSong((Song)_songSelectScreen.SelectedItem.Tag);
				if (SongSelected != null)
				{
					SongSelected(this,new SongSelectedEventArgs(s));
				}

			}

		}

		/// <summary>
		/// Draws two centered lines whose color fades from red to white with textFlashTimer's
		/// progress; at PercentComplete 0.5 the color sits halfway.
		/// </summary>
		void _loadingSongScreen_AfterDraw(object sender, DrawEventArgs e)
		{
			if (drawTextBatch == null)
			{
				drawTextBatch = new SpriteBatch(e.Device);
			}

			Viewport vp = e.Device.Viewport;
			Rectangle titleSafe = vp.TitleSafeArea;

			textFlashTimer.Update(e.GameTime.ElapsedGameTime);
			Color textColor = Color.Lerp(Color.Red, Color.White, textFlashTimer.PercentComplete);
			drawTextBatch.Begin();
			// Starting one line spacing above center puts the pair around the vertical middle: a
			// center Y of 360 and spacing 40 put the lines at 320 and 360.
			float yp = titleSafe.Center.Y - _largeFont.LineSpacing;
			string text = "Loading Song";
			Vector2 size = _largeFont.MeasureString(text);
			DrawingTools.DrawOutlinedText(drawTextBatch, _largeFont, text, new Vector2(titleSafe.Center.X - size.X / 2, yp), textColor, Color.Black, 2);
			yp += _largeFont.LineSpacing;
			text = "Please Wait...";
			size = _largeFont.MeasureString(text);
			DrawingTools.DrawOutlinedText(drawTextBatch, _largeFont, text, new Vector2(titleSafe.Center.X - size.X / 2, yp), textColor, Color.Black, 2);
			drawTextBatch.End();

		}

		void StarupLookupThread()
		{
		}

		/// <summary>
		/// Runs every frame after the song list draws: it may start the lookup thread, sets the
		/// list area and draws the heading or an empty-library message.
		/// </summary>
		private void _songSelectScreen_AfterDraw(object sender, DrawEventArgs e)
		{
			// This starts the lookup thread on the first draw after AddSongsThread pushes this
			// screen. The flag is still false then, and no thread is running. The flag is set
			// before the thread starts, so its loop does not exit at once, and stays set so a
			// second thread does not start on later frames.
			if (!continueArtistLookup && _artistLookupThread == null)
			{
				continueArtistLookup = true;
				_artistLookupThread = new Thread(new ThreadStart(ArtistLookupThread));
				_artistLookupThread.Name = "Artist Lookup Thread";
				_artistLookupThread.Start();
			}
			continueArtistLookup = true;
			Viewport vp = e.Device.Viewport;
			Rectangle titleSafe = vp.TitleSafeArea;

			// Leaves two large-font line spacings above the list for the heading. A title-safe top
			// of 36, height 648 and spacing 40 give a list area starting at 116 with height 568.
			Rectangle destRect = new Rectangle(titleSafe.Left, vp.TitleSafeArea.Top + _largeFont.LineSpacing * 2, vp.TitleSafeArea.Width, vp.TitleSafeArea.Height - _largeFont.LineSpacing * 2);
			_songSelectScreen.destRect = destRect;

			if (SpriteBatch == null)
			{
				SpriteBatch = new SpriteBatch(e.Device);
			}
			SpriteBatch.Begin();
			 
			// With no songs, a message centered in the title-safe area replaces the heading.
			if (_songSelectScreen.MenuItems.Count == 0)
			{
				string s = "Empty Music Library";
				Vector2 size = _largeFont.MeasureString(s);
				DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, s, new Vector2(vp.TitleSafeArea.Center.X - size.X / 2, vp.TitleSafeArea.Center.Y - size.Y / 2), Color.White, Color.Black, 2);
			}
			else
			{
				string s = "Choose Song";
				Vector2 size = _largeFont.MeasureString(s);
				// The heading is centered on the full viewport width but placed at the title-safe
				// top.
				DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, s, new Vector2(e.Device.Viewport.Width / 2 - size.X / 2, vp.TitleSafeArea.Top), Color.White, Color.Black, 2);
			}

			SpriteBatch.End();

			//get artist for selected		
			SongSelectMenuSongItem song = null;
			if (_songSelectScreen.MenuItems.Count > 0)
			{
				song = (SongSelectMenuSongItem)_songSelectScreen.SelectedItem;
			}
			if (song != null)
			{
				string artistName = song.ArtistName;
			}
		}

		void _songSelectScreen_BeforeDraw(object sender, DrawEventArgs e)
		{

		}

		/// <summary>
		/// Uses the same list area and heading placement as the song list, before the list draws.
		/// </summary>
		private void _sourceSelectScreen_BeforeDraw(object sender, DrawEventArgs e)
		{
			Viewport vp = e.Device.Viewport;
			Rectangle titleSafe = vp.TitleSafeArea;

			Rectangle destRect = new Rectangle(titleSafe.Left, vp.TitleSafeArea.Top + _largeFont.LineSpacing * 2, vp.TitleSafeArea.Width, vp.TitleSafeArea.Height - _largeFont.LineSpacing * 2);
			_sourceSelectScreen.destRect = destRect;

			if (SpriteBatch == null)
			{
				SpriteBatch = new SpriteBatch(e.Device);
			}
			SpriteBatch.Begin();

			string s = "Choose Library";
			Vector2 size = _largeFont.MeasureString(s);
			DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, s, new Vector2(e.Device.Viewport.Width / 2 - size.X / 2, vp.TitleSafeArea.Top), Color.White, Color.Black, 2);

			SpriteBatch.End();
		}
		/// <summary>
		/// Uses the same layout as the other list screens, with a song heading.
		/// </summary>
		void _demoSongsScreen_BeforeDraw(object sender, DrawEventArgs e)
		{
			Viewport vp = e.Device.Viewport;
			Rectangle titleSafe = vp.TitleSafeArea;

			Rectangle destRect = new Rectangle(titleSafe.Left, vp.TitleSafeArea.Top + _largeFont.LineSpacing * 2, vp.TitleSafeArea.Width, vp.TitleSafeArea.Height - _largeFont.LineSpacing * 2);
			_demoSongsScreen.destRect = destRect;

			if (SpriteBatch == null)
			{
				SpriteBatch = new SpriteBatch(e.Device);
			}
			SpriteBatch.Begin();

			string s = "Choose Song";
			Vector2 size = _largeFont.MeasureString(s);
			DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, s, new Vector2(e.Device.Viewport.Width / 2 - size.X / 2, vp.TitleSafeArea.Top), Color.White, Color.Black, 2);

			SpriteBatch.End();
		}
		/// <summary>
		/// Uses the same layout as the other list screens and also updates the Custom entry's
		/// color.
		/// </summary>
		void _demoSelectScreen_BeforeDraw(object sender, DrawEventArgs e)
		{
			Viewport vp = e.Device.Viewport;
			Rectangle titleSafe = vp.TitleSafeArea;

			Rectangle destRect = new Rectangle(titleSafe.Left, vp.TitleSafeArea.Top + _largeFont.LineSpacing * 2, vp.TitleSafeArea.Width, vp.TitleSafeArea.Height - _largeFont.LineSpacing * 2);
			_demoSelectScreen.destRect = destRect;

			if (SpriteBatch == null)
			{
				SpriteBatch = new SpriteBatch(e.Device);
			}
			SpriteBatch.Begin();

			string s = "Choose Library";
			Vector2 size = _largeFont.MeasureString(s);
			DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, s, new Vector2(e.Device.Viewport.Width / 2 - size.X / 2, vp.TitleSafeArea.Top), Color.White, Color.Black, 2);

			SpriteBatch.End();
			// Rechecked every frame, so the entry's color follows the trial state at draw time.
			if (Guide.IsTrialMode)
			{
				customItem.Color = Color.Gray;
			}
			else
			{
				customItem.Color = Color.White;
			}
		}

		private void _demoSongsScreen_BackClicked(object sender, SelectedEventArgs e)
		{
			//pop back to intro
			PopScreen();
		}
		/// <summary>
		/// Demo songs need no loading step, so the event is raised at once with the entry's tag.
		/// </summary>
		private void _demoSongsScreen_Clicked(object sender, SelectedEventArgs e)
		{
			if (SongSelected != null)
			{
				SongSelected(this,new SongSelectedEventArgs((SuperstarSong)e.Tag));
			}
		}

		/// <summary>
		/// Draws the same flashing two-line layout as the loading screen, naming the chosen source.
		/// </summary>
		private void _retreiveMediaScreen_AfterDraw(object sender, DrawEventArgs e)
		{
			if (drawTextBatch == null)
			{
				drawTextBatch = new SpriteBatch(e.Device);
			}

			Viewport vp = e.Device.Viewport;
			Rectangle titleSafe = vp.TitleSafeArea;

			textFlashTimer.Update(e.GameTime.ElapsedGameTime);
			Color textColor = Color.Lerp(Color.Red, Color.White, textFlashTimer.PercentComplete);
			drawTextBatch.Begin();
			float yp = titleSafe.Center.Y - _largeFont.LineSpacing;
			// The name comes through SelectedSource, so the source list's selection must still be
			// set while this screen shows.
			string text = "Getting Songs from " + SelectedSource.Name;
			Vector2 size = _largeFont.MeasureString(text);
			DrawingTools.DrawOutlinedText(drawTextBatch, _largeFont, text, new Vector2(titleSafe.Center.X - size.X / 2, yp), textColor, Color.Black, 2);
			yp += _largeFont.LineSpacing;
			text = "Please Wait...";
			size = _largeFont.MeasureString(text);
			DrawingTools.DrawOutlinedText(drawTextBatch, _largeFont, text, new Vector2(titleSafe.Center.X - size.X / 2, yp), textColor, Color.Black, 2);
			drawTextBatch.End();
		}

		private void _demoSelectScreen_BackClicked(object sender, SelectedEventArgs e)
		{
			Back();
		}
		private void _songSelectScreen_BackClicked(object sender, SelectedEventArgs e)
		{
			// Clearing the flag ends the lookup loop, after which the thread sets its reference to
			// null.
			continueArtistLookup = false;
			PopScreen();
		}
		private void _sourceSelectScreen_BackClicked(object sender, SelectedEventArgs e)
		{
			PopScreen();
		}

		/// <summary>
		/// Demo opens the built-in list; Custom opens the source list, or in trial mode shows the
		/// purchase warning and stays put.
		/// </summary>
		private void _demoSelectScreen_Clicked(object sender, SelectedEventArgs e)
		{
			//go to song screen
			DemoItems sel = (DemoItems)e.Tag;
			switch (sel)
			{
				case DemoItems.Demo:
					PushScreen(_demoSongsScreen);
					break;
				case DemoItems.Custom:
					if (!Guide.IsTrialMode)
					{
						PushScreen(_sourceSelectScreen);
					}
					else
					{
						AvatarSuperstarGame.Instance.ShowPurchaseWarning();
					}
					break;
			}

		}
		public event EventHandler<SongSelectedEventArgs> SongSelected;
		/// <summary>
		/// Clearing the flag before pushing the loading screen makes the lookup thread leave its
		/// loop, load _selectedItem's data and then signal done.
		/// </summary>
		private void _songSelectScreen_Clicked(object sender, SelectedEventArgs e)
		{
			continueArtistLookup = false;
			_selectedItem = (SongSelectMenuSongItem)_songSelectScreen.SelectedItem;
			//load up some dat shizzle
			PushScreen(_loadingSongScreen);
		}



		//------------------


		private void _sourceSelectScreen_Clicked(object sender, SelectedEventArgs e)
		{
			//clear out list and fill up with new items
			string oldLib = null;
			// Libraries are compared by source name; on the first pick oldLib stays null, so the
			// list is always filled then.
			if (_mediaLib != null)
			{
				oldLib = _mediaLib.MediaSource.Name;
			}
			_mediaLib = new MediaLibrary(SelectedSource);
			//if we have a new library, refill
			if (oldLib != _mediaLib.MediaSource.Name)
			{
				// Songs, items and both queue structures are cleared together; the last two are
				// cleared under the queue lock that the lookup thread and QueueForInfoDownload
				// also take.
				_songSelectScreen.MenuItems.Clear();
				_songs.Clear();
				
				lock (_artistList)
				{
					_artistLookUp.Clear();
					_artistList.Clear();
				}

				// The retrieve screen goes up before the thread starts, so the thread's pop always
				// takes it off, however quickly the songs are read.
				PushScreen(_retreiveMediaScreen);
				_songsThread = new Thread(new ThreadStart(AddSongsThread));
				_songsThread.Name = "Fill Songs Thread";
				_songsThread.Start();
			}
			else
			{
				// Same library: the cached items are reused and a new lookup thread is started.
				// Assigning it to _artistLookupThread makes any older thread leave its loop.
				PushScreen(_songSelectScreen);
				continueArtistLookup = true;
				_artistLookupThread = new Thread(new ThreadStart(ArtistLookupThread));
				_artistLookupThread.Name = "Artist Lookup Thread";
				_artistLookupThread.Start();
			}
		}

		/// <summary>
		/// Runs on the songs thread; each new item joins the back of the artist queue, so names
		/// arrive in library order unless an item is moved up.
		/// </summary>
		void FillSongs()
		{
		
			foreach (Song s in _songs)
			{
				SongSelectMenuSongItem it = new SongSelectMenuSongItem(_largeFont, _medFont, _smallFont, s);
				it.QueueForInfoDownload();
				_songSelectScreen.MenuItems.Add(it);
			}
		}

		/// <summary>
		/// Queue of items still waiting for an artist name, shared across instances and guarded by
		/// locking on this list.
		/// </summary>
		public static LinkedList<SongSelectMenuSongItem> _artistList = new LinkedList<SongSelectMenuSongItem>();
		/// <summary>
		/// Maps each queued item to its node so it can be moved without a search. An entry stays
		/// until that item's lookup has finished, even while its node is out of the list.
		/// </summary>
		public static Dictionary<SongSelectMenuSongItem, LinkedListNode<SongSelectMenuSongItem>> _artistLookUp = new Dictionary<SongSelectMenuSongItem, LinkedListNode<SongSelectMenuSongItem>>();
		/// <summary>
		/// Run flag for the lookup loop; the click and back handlers clear it to stop the thread.
		/// </summary>
		bool continueArtistLookup = false;
		/// <summary>
		/// Node the lookup thread is working on, already unlinked; QueueForInfoDownload skips it so
		/// it is not linked back in.
		/// </summary>
		static LinkedListNode<SongSelectMenuSongItem> lookUpNode;
		/// <summary>
		/// Works through the artist queue front-first until continueArtistLookup is cleared or a
		/// newer lookup thread takes its place. It sleeps 250 ms when the queue is empty.
		/// </summary>
		public void ArtistLookupThread()
		{
				while (continueArtistLookup && _artistLookupThread == Thread.CurrentThread)
				{
					if (_artistList.Count == 0)
					{
						Thread.Sleep(250);
					}
					else
					{
						lock (_artistList)
						{
							// The first node is the most urgent item, because items being measured
							// or drawn are moved to the front.
							lookUpNode = _artistList.First;
							_artistList.Remove(lookUpNode);
						}
						SongSelectMenuSongItem it = lookUpNode.Value;
						try
						{
							// System updates are suspended around the artist read, and the finally
							// block resumes them even if the read throws.
							AvatarSuperstarGame.Instance.SuspendSystemUpdates();
							it.GetArtistName();
						}
						finally
						{
							AvatarSuperstarGame.Instance.ResumeSystemUpdates();
						}
						//takes time to lock and unlock, give other threads a chance to wangle the lock
						//if another prioritzed song is awaiting the lock, and our thread is moving on immediately, well, 
						//we get sloppy
						Thread.Sleep(10);
						// Removing the dictionary entry only after the name is set keeps
						// QueueForInfoDownload from queueing the item again mid-lookup.
						lock (_artistList)
						{
							_artistLookUp.Remove(it);
						}

					}
				}

				// If a song was chosen, its remaining data is loaded before the thread reports
				// done by setting itself to null. A replaced thread leaves the newer one's
				// reference alone.
				if (_selectedItem != null)
				{
					AvatarSuperstarGame.Instance.SuspendSystemUpdates();
					_selectedItem.GetAllData();
					AvatarSuperstarGame.Instance.ResumeSystemUpdates();
				}
				if (_artistLookupThread == Thread.CurrentThread)
				{
					_artistLookupThread = null;
				}
			

		}
		/// <summary>
		/// Reads the songs on a worker thread, then builds the items, pops the waiting screen and
		/// shows the song list.
		/// </summary>
		public void AddSongsThread()
		{
			Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });
			try
			{
				// Updates are suspended while the library is enumerated and resumed in finally, so
				// they return even if enumeration throws.
				AvatarSuperstarGame.Instance.SuspendSystemUpdates();
				SongCollection songs = _mediaLib.Songs;
				foreach (Song song in songs)
				{
					_songs.Add(song);
				}
			}
			finally
			{
				AvatarSuperstarGame.Instance.ResumeSystemUpdates();
			}

			FillSongs();
			PopScreen();
			PushScreen(_songSelectScreen);
		}

		#region fonts/text/etc

		/// <summary>
		/// Shared by the two waiting screens; each of their draws advances it by the frame's
		/// elapsed time.
		/// </summary>
		OneShotTimer textFlashTimer = new OneShotTimer(TimeSpan.FromSeconds(.5), true);
		#region songselectmenuitems
		/// <summary>
		/// Text entry that grows when selected, using the large font then and the second font
		/// otherwise. Both Measure and Draw set the font, so layout uses the same size that is
		/// drawn.
		/// </summary>
		public class SongSelectMenuTextItem : LongListScreen.TextItem
		{
			SpriteFont _largeFont;
			SpriteFont _smallFont;
			public SongSelectMenuTextItem(SpriteFont largeFont, SpriteFont smallFont, string text, object tag)
				: base(text, largeFont, tag)
			{
				_largeFont = largeFont;
				_smallFont = smallFont;

			}

			public override void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, Vector2 pos)
			{
				if (Selected)
				{
					Font = _largeFont;
				}
				else
				{
					Font = _smallFont;
				}

				base.Draw(device, spriteBatch, gameTime, pos);
			}

			public override Vector2 Measure()
			{
				if (Selected)
				{
					Font = _largeFont;
				}
				else
				{
					Font = _smallFont;
				}

				return base.Measure();
			}
		}
		/// <summary>
		/// List entry for a library song, showing its name above "by" and the artist. The name and
		/// album are read from the Song on first use and cached, while the artist is read only by
		/// GetArtistName or GetAllData.
		/// </summary>
		public class SongSelectMenuSongItem : LongListScreen.MenuItem
		{
			SpriteFont _largeFont;
			SpriteFont _medFont;
			SpriteFont _smallFont;
			public Color Color = Color.White;
			public Color SelectedColor = Color.Red;
			string _name;
			string _artist;
			string _albumName;
			Song Song
			{
				get
				{
					return ((Song)Tag);
				}
			}

			public string SongName
			{
				get
				{
					if (_name == null) { _name = Song.Name; }
					return _name;
				}
			}
			/// <summary>
			/// Never reads the artist itself: an unknown artist yields an empty string and queues
			/// or promotes the item. Since Measure and Draw call this, items on screen move to the
			/// front of the queue.
			/// </summary>
			public string ArtistName
			{
				get
				{
					if (_artist == null)
					{
						QueueForInfoDownload();
						return "";
					}
			
					return _artist;
				}
			}
			public string AlbumName
			{
				get
				{

					if (_albumName == null) { _albumName = Song.Album.Name; }
					return _albumName;
				}
			}
			/// <summary>
			/// Called on the lookup thread for the chosen song, so that its artist and album are
			/// ready before playback.
			/// </summary>
			public void GetAllData()
			{
				if (_artist == null) { _artist = Song.Artist.Name; }
				if (_albumName == null) { _albumName = Song.Album.Name; }
			}
			/// <summary>
			/// A new item is appended; an item already waiting is moved to the front unless it is
			/// already first or being looked up. For example, queue A,B,C with B on screen becomes
			/// B,A,C. Items that already have an artist are ignored.
			/// </summary>
			public void QueueForInfoDownload()

			{
				lock (_artistList)
				{
					if (_artist == null)
					{
						LinkedListNode<SongSelectMenuSongItem> node;
						if (_artistLookUp.TryGetValue(this, out node))
						{
						
							if (node != lookUpNode && _artistList.First != node)
							{
								_artistList.Remove(node);
								//(we dont want it to be linked twice)
								//re-add to the front queue
								_artistList.AddFirst(node);
							
							}
						}
						else
						{
							_artistLookUp[this] = _artistList.AddLast(this);
						}
					}
				}
			}
			public void GetArtistName()
			{
				if (_artist == null) { _artist = Song.Artist.Name; }
			}

			/// <summary>
			/// Drives the selected item's color pulse; each 0.25 s run flips the fade direction.
			/// </summary>
			OneShotTimer flashTimer = new OneShotTimer(TimeSpan.FromSeconds(.25));
			bool selectedDirection = false;
			public SongSelectMenuSongItem(SpriteFont largeFont, SpriteFont medFont,SpriteFont smallFont, Song song)
				: base(song)
			{
				_largeFont = largeFont;
				_smallFont = smallFont;
				_medFont = medFont;
			}
			/// <summary>
			/// The width is the wider of the two lines and the height is their sum: a name of
			/// 200×30 and an artist line of 150×20 give 200×50. The "by " prefix is measured even
			/// while the artist is still empty.
			/// </summary>
			public override Vector2 Measure()
			{
				string songName = SongName;
				string artistName = "by " + ArtistName;
				SpriteFont nameFont, artistFont;
				if (Selected)
				{
					nameFont = _largeFont;
					artistFont = _medFont;
				}
				else
				{
					nameFont = _medFont;
					artistFont = _smallFont;
				}

				Vector2 nameDim = nameFont.MeasureString(songName);
				Vector2 artistDim = artistFont.MeasureString(artistName);
				return new Vector2(artistDim.X > nameDim.X ? artistDim.X : nameDim.X, nameDim.Y + artistDim.Y);
			}
			public override void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, Vector2 pos)
			{

				SpriteFont nameFont, artistFont;
				Color c = Color;
				if (Selected)
				{
					nameFont = _largeFont;
					artistFont = _medFont;
					// When the timer expires it restarts and the direction flips, so the color
					// ping-pongs between Color and SelectedColor every 0.25 s.
					flashTimer.Update(gameTime.ElapsedGameTime);
					if (flashTimer.Expired)
					{
						flashTimer.Reset();
						selectedDirection = !selectedDirection;

					}
					if (selectedDirection)
					{
						c = Color.Lerp(Color, SelectedColor, flashTimer.PercentComplete);
					}
					else
					{
						c = Color.Lerp(SelectedColor, Color, flashTimer.PercentComplete);
					}
				}
				else
				{
					nameFont = _medFont;
					artistFont = _smallFont;
				}
				string songName = SongName;
				string artistName = "by " + ArtistName;

				int metric = nameFont.LineSpacing;

				Vector2 nameDim = nameFont.MeasureString(songName);
				Vector2 artistDim = artistFont.MeasureString(artistName);
				// If the name is wider than the artist line by more than one name line spacing,
				// the artist is right-aligned under the name; otherwise it is indented by that
				// spacing. With a spacing of 30, a name of 300 and an artist line of 120 put the
				// artist at pos.X + 180; a name of 100 puts it at pos.X + 30.
				if (nameDim.X > artistDim.X + metric)
				{
					DrawingTools.DrawOutlinedText(spriteBatch, nameFont, songName, pos, c, Color.Black, 1);
					// The artist line is skipped until the name is known.
					if (!string.IsNullOrEmpty(ArtistName))
					{
						DrawingTools.DrawOutlinedText(spriteBatch, artistFont, artistName, new Vector2(pos.X + (nameDim.X - artistDim.X), pos.Y + nameDim.Y), c, Color.Black, 1);
					}
				}
				else
				{
					DrawingTools.DrawOutlinedText(spriteBatch, nameFont, songName, pos, c, Color.Black, 1);
					if (!string.IsNullOrEmpty(ArtistName))
					{
						DrawingTools.DrawOutlinedText(spriteBatch, artistFont, artistName, new Vector2(pos.X + metric, pos.Y + nameDim.Y), c, Color.Black, 1);
					}
				}
			}
		}
		#endregion
		#region songselected event
		/// <summary>
		/// Carries the chosen song to SongSelected handlers: a demo pick passes the demo song
		/// object, and a library pick a MediaPlayerSong wrapping the Song. The empty constructor
		/// leaves Song null.
		/// </summary>
		public class SongSelectedEventArgs : EventArgs
		{
			public SuperstarSong Song;
			public SongSelectedEventArgs()
			{
			}
			public SongSelectedEventArgs(SuperstarSong tag)
			{
				Song = tag;
			}
		}
		#endregion
		#endregion
	}
}
