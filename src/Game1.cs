/*
 * Runs a touch-and-tilt checkpoint racing game on the XNA Game loop. Update advances a small
 * integer state machine: 0 is the title, 1 the zoom-in intro, 2 the race, 3 the results and 4 the
 * pause menu. Draw renders the matching screen and also detects checkpoints, switches to results
 * at the finish and keeps the records. The car stays fixed on screen while the map texture is
 * drawn rotated and scaled around rotationOrigin, the car's position in map pixels; tilt turns the
 * map and on-screen pedals change speed. Terrain comes from a CPU copy of the map, and a short
 * history of sampled green values decides off-road and water. Records persist in isolated storage
 * as nine 32-bit integers.
 */
#region Using Statements
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Microsoft.Devices.Sensors;
using Microsoft.Advertising;
using Microsoft.Advertising.Mobile.Xna;
#endregion

namespace SimpleTouchPhone1
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public Game1()
        {
            // The device manager is created here so the orientation and full-screen settings below
            // are in place when the graphics device is created.
            graphics = new GraphicsDeviceManager(this);

            // Only one landscape orientation is offered, so the fixed screen coordinates used for
            // buttons and text never have to adapt to rotation.
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft;

            graphics.IsFullScreen = true;
            Content.RootDirectory = "Content";

            // Registers the ad component with the application id string and keeps the shared
            // instance. Adding it to Components lets the framework update and draw the banner
            // without calls from Update or Draw.
            AdGameComponent.Initialize(this, "YOUR_AD_APPLICATION_ID");
            adGameComponent = AdGameComponent.Current;
                       
            Components.Add(adGameComponent);
            // One tick is 100 ns, so 333333 ticks is about 33.3 ms. The fixed-step loop runs
            // Update roughly 30 times a second, and every per-frame constant in this class
            // (speeds, fades, the 70-frame message timers) is applied at that rate.
            TargetElapsedTime = TimeSpan.FromTicks(333333);


        }

        protected override void Initialize()
        {

            // Starts the accelerometer used for steering. Only taps are enabled as gestures, so
            // held fingers on the pedals are read through TouchPanel.GetState instead of the
            // gesture queue.
            Accelerometer.Initialize();
            TouchPanel.EnabledGestures = GestureType.Tap;
            
            // Zero means "no record yet" everywhere else. Without a save file, state 3 therefore
            // treats the first finished race as a record for the total and for every leg.
            for (int i = 0; i < checkpointCount; i++)
            {
                highScores[i] = 0;
            }
        
            // In this sample, we will just read the savegame if present
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // If a saved state file exists, load it from storage
                if (storage.FileExists(SAVEFILENAME))
                {
                    using (IsolatedStorageFileStream stream = storage.OpenFile(SAVEFILENAME, FileMode.Open))
                    {
                        if (stream != null)
                        {
                            // The buffer and the read request are sized for ten ints.
                            // saveHighScore writes nine, and only the first nine are decoded.
                            byte[] loadbuffer = new byte[4 * (checkpointCount+1)];
                            byte[] addbackbuffer = new byte[4];

                            stream.Read(loadbuffer, 0, 4 * (checkpointCount+1));

                            for (int i = 0; i < checkpointCount; i++)
                            {


                                // Copies one 4-byte slice; for example, slot 3 comes from bytes 12
                                // to 15. BitConverter uses the platform byte order on both the
                                // save and load side, so values round-trip on the same device.
                                addbackbuffer[0] = loadbuffer[4 * i];
                                addbackbuffer[1] = loadbuffer[4 * i + 1];
                                addbackbuffer[2] = loadbuffer[4 * i + 2];
                                addbackbuffer[3] = loadbuffer[4 * i + 3];
    
                                highScores[i] = BitConverter.ToInt32(addbackbuffer, 0);



                            }


                            // Slot 0 holds the best total race time, which saveHighScore copies in
                            // from highScore. Slots 1 to 8 hold the best leg times.
                            highScore = highScores[0];
                        }
                    }
                }
            }
            // In XNA, base.Initialize is what triggers LoadContent, so the records are already
            // loaded before any content is.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);


            // The map texture is drawn every frame and is also copied to mapPixelData at the end
            // of this method, so its pixel colours drive the terrain tests.
            map = Content.Load<Texture2D>("map4");
            racecar = Content.Load<Texture2D>("redcar2_");
            
            keyup = Content.Load<Texture2D>("keyup_");
            keydown = Content.Load<Texture2D>("keydown_");
            key = Content.Load<Texture2D>("key_");
            flag = Content.Load<Texture2D>("flag2_");
            swirl = Content.Load<Texture2D>("swirl_");

            
            font1 = Content.Load<SpriteFont>("SpriteFont1");
            font2 = Content.Load<SpriteFont>("SpriteFont2");
            gold = Content.Load<Texture2D>("gold_");
            silver = Content.Load<Texture2D>("silver_");
            bronze = Content.Load<Texture2D>("bronze_");
            check = Content.Load<Texture2D>("check_");
            arrow = Content.Load<Texture2D>("arrow");
            ring = Content.Load<Texture2D>("flagring_");
            title = Content.Load<Texture2D>("title_");
            titleborder = Content.Load<Texture2D>("titleborder_");


            chime = Content.Load<SoundEffect>("_flag_");
            dirt = Content.Load<SoundEffect>("_offroad2_");
            tire = Content.Load<SoundEffect>("_squeal_loop1_");
            water = Content.Load<SoundEffect>("_splash2_");
            
            cheer = Content.Load<SoundEffect>("_gameover_");
            tap = Content.Load<SoundEffect>("_KbdKeyTap_");
            

            

            
            
            // The two looped sounds get instances because their volume and pitch change every
            // frame. The one-shot effects are played straight from their SoundEffect.
            dirtSound = dirt.CreateInstance();
            tireSound = tire.CreateInstance();
           
            dirtSound.Volume = 0.0f;
            dirtSound.IsLooped = true;
            // Both loops start at volume 0 and are never stopped. Update and Draw only raise or
            // lower their volume, so silence means volume 0, not a stopped instance.
            dirtSound.Play();

            tireSound.Volume = 0.0f;
            tireSound.IsLooped = true;
            tireSound.Play();


            // A 300 by 50 banner placed at the top edge; x is half the preferred width minus half
            // the banner width, which centres it.
            bannerAd = adGameComponent.CreateAd("Image300_50",
                new Rectangle(graphics.PreferredBackBufferWidth / 2 - 150, 0, 300, 50));
            // Ad failures are only recorded, and the game runs on without the banner.
            bannerAd.ErrorOccurred += bannerAd_ErrorOccurred;


            // Row-major copy of the map: pixel (x, y) sits at index y * map.Width + x, which is
            // how pixelArrayUpdate reads the terrain under the car.
            mapPixelData = new Color[map.Width * map.Height];
            map.GetData(mapPixelData);
            

        }

        /// <summary>
        /// Keeps the ad error text in errorString; nothing else reacts to the failure.
        /// </summary>
        private void bannerAd_ErrorOccurred(object sender, AdErrorEventArgs e)
        {
            errorString = e.Error.Message;
        }

        /// <summary>
        /// Puts every per-race value back to its starting state. Update calls it on every frame of
        /// states 0 and 3, so those screens continuously hold a freshly reset race for state 1 to
        /// start from. checkpointTimes is not cleared here, so the results screen can keep reading
        /// the finished race; state 1 clears it instead.
        /// </summary>
        private void resetGame()
        {
            playEndSound = false;
            playWaterSound = false;
            checkpointsHit = 0;
            // random must exist before the resetSpoke loop at the end of this method, because
            // resetSpoke draws lengths and scales from it.
            random = new Random();

            // The map is drawn at mapPos with rotationOrigin as its origin, so this map point
            // appears under the car. Starting at the map centre puts the car in the middle of the
            // track image.
            rotationOrigin.Y = map.Height / 2f;
            rotationOrigin.X = map.Width / 2f;

            carRotationOrigin.X = racecar.Width / 2f;
            carRotationOrigin.Y = racecar.Height / 2f;

            
            mapRotation = 0f;
            carRotation = 0.0f;
            carspeed = 0.0f;

            // Car and map anchor start together at the screen centre, and state 1 slides both down
            // by the same amount.
            carpos.X = graphics.PreferredBackBufferWidth / 2f;
            carpos.Y = graphics.PreferredBackBufferHeight / 2f;
            mapPos.X = carpos.X;
            mapPos.Y = carpos.Y;

            arrowPos.X = carpos.X;
            // The arrow sits above the car at 65% of its starting height. For example, with a back
            // buffer 480 high, 240 becomes 156. It keeps this position after the intro moves the
            // car down.
            arrowPos.Y = carpos.Y*0.65f;

            // The intro zoom runs from 1 to 6 at 2% per frame, taking 91 frames (1.02^91 is about
            // 6.06), about three seconds at 30 frames a second.
            mapScale = 1.0f;
            correctScale = 6.0f;

            // Up pedal at the bottom right. Its drawn size is keyScale times the texture size, and
            // subtracting 1.2 times that size leaves a margin of a fifth of the size from the
            // right and bottom edges.
            keyuppos.X = graphics.PreferredBackBufferWidth - keyScale * keyup.Width * 1.2f;
            keyuppos.Y = graphics.PreferredBackBufferHeight - keyScale * keyup.Height * 1.2f;

            // The down pedal mirrors the up pedal at the bottom left, with the same 0.2 inset.
            keydownpos.X =  keyScale * keydown.Width * 0.2f;
            keydownpos.Y = graphics.PreferredBackBufferHeight - keyScale * keydown.Height * 1.2f ;

           

            // The start/pause key sits at the top left with the same inset.
            keypos.X = keyScale * key.Width * 0.2f;
            keypos.Y = keyScale * key.Height * 0.2f;

            // Grey with partial alpha, used to tint inactive controls and the checkpoint ring.
            disabled.A = 150;
            disabled.R = 150;
            disabled.G = 150;
            disabled.B = 150;
            
            flagPos.X = 400;
            flagPos.Y = 240;
            
            // 195 is one of the values pixelOffRoad treats as road and not one pixelWater treats as
            // water, so the race starts with neither test firing.
            for (int j = 0; j < pixelOffRoadCount; j++) pixelOffRoadTracker[j] = 195;

            //Set checkpoints
            checkpoints[0].X = 472; checkpoints[0].Y = 185;
            // Entries are map-texture pixel coordinates, the same space as rotationOrigin, and
            // checkpoint() only accepts them in index order.
            checkpoints[1].X = 376; checkpoints[1].Y = 76;
            checkpoints[2].X = 102; checkpoints[2].Y = 168;
            checkpoints[3].X = 314; checkpoints[3].Y = 317;
            checkpoints[4].X = 110; checkpoints[4].Y = 395;
            checkpoints[5].X = 431; checkpoints[5].Y = 416;
            checkpoints[6].X = 731; checkpoints[6].Y = 377;
            checkpoints[7].X = 730; checkpoints[7].Y = 136;
            // Entry 8 repeats entry 0, so the finish is the start point. checkpoint() only treats
            // a hit there as the finish once entry 7 has a time.
            checkpoints[8].X = 472; checkpoints[8].Y = 185; //finish line

            for (int j = 0; j < smokeSpokes; j++)
            {
                // Spoke angles are in radians: 6 * j / 20 gives 0, 0.3, … 5.7. This spreads the 20
                // spokes over nearly a full turn, since a full turn is about 6.28.
                smokeRotation[j] = 6*( (float)j / smokeSpokes );
                resetSpoke(j);
            }

        }
        
        /// <summary>
        /// Zero marks a checkpoint as not reached. State 1 calls this every frame, so the race
        /// starts with no times.
        /// </summary>
        private void resetCheckpointTimes()
        {
            for (int i=0; i<checkpointCount; i++) checkpointTimes[i]=0;
        }

        /// <summary>
        /// Counts how many of the first m checkpoint times are still zero and reports whether at
        /// least one is; for m = 0 it returns false.
        /// </summary>
        private bool missedCheckpoints(int m)
        {
            int i=0;
            int c=0;
            while (i < m)
            {
                if (checkpointTimes[i] == 0) c++;
                i++;
            }
            if (c>0) return true;
            else return false;
        }

        /// <summary>
        /// Finds the first of checkpoints 0 to 7 within 20 map pixels of rotationOrigin. If it is
        /// the next one in order, records its TickCount, plays the chime and returns its index;
        /// otherwise returns -1. Entry 8 is never distance-tested: a hit on entry 0 counts as the
        /// finish once entry 7 has a time.
        /// </summary>
        private int checkpoint()
        {
           
            float closeness=20.0f;
            float totaldist;
            int i=0;
            float xdist, ydist;
            bool hit=false;
            // The loop stops at the first hit, so on exit i is one past the hit index and the i--
            // below turns it into the hit index. Without a hit, i ends at 7 and is ignored because
            // hit is false.
            while (i < checkpointCount - 1 && !hit)
            {
                xdist = checkpoints[i].X - rotationOrigin.X; xdist *= xdist;
                ydist = checkpoints[i].Y - rotationOrigin.Y; ydist *= ydist;
                totaldist = (float)Math.Sqrt(xdist + ydist);
                
                if (totaldist < closeness)
                {
                    hit = true;
                }
                i++;

                
            }
            i--;
            
                // Start and finish share coordinates, so a hit on entry 0 after entry 7 has a time
                // is remapped to index 8, the finish.
                if (checkpointTimes[checkpointCount-2] != 0 && i==0 && hit)
                {
                    i = checkpointCount - 1; 
                }
            
            if (hit)
            {
                // First hit of a race: only crossing the start (entry 0) with no time yet starts
                // the clock. Any other checkpoint is ignored until then.
                if (checkpointsHit == 0)
                {
                    if (i == 0 && checkpointTimes[0] == 0)
                    {
                            checkpointTimes[0] = Environment.TickCount;
                            if (playSoundEffects) chime.Play();
                            checkpointsHit++;
                            return 0;
                    }
                }
                else
                {
                    // Later hits count only in order: checkpoint i needs a time at i-1 and none at
                    // i. Example: with 0, 1 and 2 timed, touching 4 or touching 2 again returns
                    // -1. Touching 3 stores its time, raises checkpointsHit from 3 to 4 and
                    // returns 3.
                    if (i > 0)
                    {
                        if (checkpointTimes[i - 1] != 0 && checkpointTimes[i] == 0)
                        {
                            checkpointTimes[i] = Environment.TickCount;
                            if (playSoundEffects) chime.Play();
                            checkpointsHit++;
                            return i;
                        }
                    }

                }
                
            }
            return -1;


        }
        
        protected override void UnloadContent()
        {
        }


        /// <summary>
        /// Drains the gesture queue and returns true at the first tap inside the region at pos,
        /// which is the texture size times keyScale; the rest of the queue is then flushed. Taps
        /// elsewhere are consumed and lost, so a later call in the same frame finds the queue
        /// empty.
        /// </summary>
        private bool tapState(Vector2 pos, Texture2D tex)
        {
            while (TouchPanel.IsGestureAvailable)
            {
                
                GestureSample gesture = TouchPanel.ReadGesture();

                switch (gesture.GestureType)
                {
                    case GestureType.Tap:
                        if (InRegion(gesture.Position, pos, tex))
                        {
                            emptyTouchQueue();
                            return true;
                        }
                        break;

                }
            }
            return false;
        }

        /// <summary>
        /// Tests a point against a Rectangle by reusing InRegion, which multiplies texture size by
        /// keyScale. It builds a throwaway texture of the rectangle size divided by keyScale so the
        /// product gives the rectangle back. Example: a 100 by 60 rectangle with keyScale 2 gives a
        /// 50 by 30 probe, tested as 100 by 60. The probe is disposed after the test.
        /// </summary>
        private bool inRectRegion(Vector2 position, Rectangle rect)
        {
            
                Vector2 corner = new Vector2();
                                    corner.X = rect.X;
                                    corner.Y = rect.Y;

                using (Texture2D probe = new Texture2D(GraphicsDevice, (int)(rect.Width / keyScale), (int)( rect.Height / keyScale)))
                    return InRegion(position, corner, probe);

         }


        /// <summary>
        /// Reads the gesture queue for the pause menu and returns 1 for reset, 2 for the sound
        /// toggle, 3 for resume, or 0 when no tap hit a button. The button rectangles it tests are
        /// laid out by Draw in state 4.
        /// </summary>
        private int pauseTapState()
        {
            
            while (TouchPanel.IsGestureAvailable)
            {
                
                GestureSample gesture = TouchPanel.ReadGesture();

                switch (gesture.GestureType)
                {
                    case GestureType.Tap:
                        // Buttons are checked top to bottom. Each sits 10 pixels below the
                        // previous one with equal heights, so they never overlap and at most one
                        // matches.
                        if ( inRectRegion(gesture.Position, resetButtonPos))
                        {
                            emptyTouchQueue();
                            return 1;
                        }

                        if (inRectRegion(gesture.Position, sfxButtonPos))
                        {
                            emptyTouchQueue();
                            return 2;
                        }
                        if (inRectRegion(gesture.Position, resumeButtonPos))
                        {
                            emptyTouchQueue();
                            return 3;
                        }

                        break;
                    default: 
                        break;

                }
            }
            return 0;
        }

        /// <summary>
        /// Ten rounds of reading the touch state and discarding every queued gesture leave the
        /// queue empty, so the tap that just triggered an action is not seen again by the next
        /// screen's checks.
        /// </summary>
        private void emptyTouchQueue()
        {
            for (int i = 0; i < 10; i++)
            {
                    TouchPanel.GetState();
                    while (TouchPanel.IsGestureAvailable)
                    {
                        TouchPanel.ReadGesture();
                    }
            }
        }

        /// <summary>
        /// Advances the state machine once per fixed step: 0 and 3 wait for a tap on the key, 1
        /// plays the zoom-in, 2 runs the race, and 4 handles the pause menu. The switch into state
        /// 3 happens in Draw, not here.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            float turnRate = 0f;
            int pauseButton;

           
            /*
            for Back button support 
            */
            GamePadState gs = GamePad.GetState(PlayerIndex.One);
            // Back exits the game from every state.
            if (gs.Buttons.Back == ButtonState.Pressed) Exit();


            /*
            various game states (!!!!)
            */
            if (state == 0 || state==3)
            {
                resetButtonCount=0;
                // resetGame runs on every frame of these states, not just on entry.
                resetGame();
                if (tapState(keypos, key))
                {
                    if (playSoundEffects) tap.Play();
                    state = 1;
                }
            }
            else if (state == 1)
            {
                // Clearing the times on every intro frame makes the race begin with no checkpoint
                // reached.
                resetCheckpointTimes();


                mapScale = mapScale * 1.02f;
                // Car and map anchor slide down by a fixed step per frame. Example with a
                // 480-pixel-high buffer: 0.25 * 480 / 6 / 12.24 gives about 1.63 pixels per frame.
                // Over the 91 zoom frames that is about 149 pixels, taking the car from y 240 to
                // about 389.
                float slidePerFrame = 0.25f * graphics.PreferredBackBufferHeight / correctScale / (correctScale * 2.04f);

                carpos.Y = carpos.Y + slidePerFrame;
                mapPos.Y = carpos.Y;

                if (mapScale >= correctScale) 
                { 
                    // Clearing doneSmoke plays a smoke burst around the car as the race begins.
                    state = 2;
                    doneSmoke = false;
                }
            }
            else if (state == 4)
            {
                pauseButton = pauseTapState();
                
                // Resume moves every recorded checkpoint time forward by the paused duration, so
                // timers and leg times leave out the pause. Example: paused at tick 100000 and
                // resumed at 104000, a start time of 90000 becomes 94000. The first checkpointsHit
                // entries are exactly the timed ones, because checkpoint() records them in order.
                if (pauseButton == 3) 
                    {
                        if (playSoundEffects) tap.Play();
                    state = 2;
                    if (checkpointsHit > 0)
                    {
                        for (int c = 0; c < checkpointsHit; c++) checkpointTimes[c] += Environment.TickCount - pauseTimer;
                    }
                    }
                
                
                
                // Reset clears the records in memory only. The file keeps the old values until
                // saveHighScore runs, which happens at the next finish because highScore 0 makes
                // any total a record. didReset greys the button and shows DONE.
                if (pauseButton == 1) 
                    {
                        if (playSoundEffects) tap.Play();
    
                    for (int c = 0; c < checkpointCount; c++) highScores[c] = 0;
                    highScore = 0;
                    didReset = true;
                    }
                    
                   
                   
                // The tap sound plays whatever the current setting, and then the setting flips.
                if (pauseButton == 2) 
                { 
                    tap.Play();
                    playSoundEffects = !playSoundEffects;
                }

    
               
            }
                  

            else if (state == 2)
            {
                // Counts racing frames; states 0 and 3 set it back to zero.
                resetButtonCount++;
                // Raw touch points are read here for held pedals; the key is checked separately
                // through the gesture queue by tapState.
                TouchCollection touchpanel = TouchPanel.GetState();


                // Sunk: every recent terrain sample is a water value. Steering, pedals and
                // movement are skipped, and the splash plays once per race because resetGame
                // clears playWaterSound. The dirt loop fades by 60% per frame, and only a tap on
                // the key, now labelled Go!, leads back to the title screen.
                if (pixelWater())
                {
                    if (!playWaterSound)
                    {
                        playWaterSound = true;
                        if (playSoundEffects) water.Play();
                    }

                    if (playSoundEffects)
                    {
                        dirtSound.Volume *= 0.4f;
                    }
                    else
                    {
                        dirtSound.Volume = 0f;
                    }
                    dirtSound.Pitch = 1.0f;
                    if (tapState(keypos, key)) state = 0;

                }
                else
                {
                    // Each finger on a pedal changes speed by 0.03 per frame; the speed limits are
                    // applied later in this frame.
                    for (int i2 = 0; i2 < touchpanel.Count; i2++)
                    {
                        if (InRegion(touchpanel[i2].Position, keyuppos, keyup))
                            carspeed += 0.03f;
                        if (InRegion(touchpanel[i2].Position, keydownpos, keydown))
                            carspeed -= 0.03f;


                        // tapState sits inside the touch loop, so the key is only checked on
                        // frames with at least one touch point. Pausing stores the tick count so
                        // that resume can shift the checkpoint times.
                        if (tapState(keypos, key))
                        {
                            didReset = false;
                            pauseTimer = Environment.TickCount;
                            if (playSoundEffects) tap.Play();
                            state = 4;
                        }

                    }

                    // A pause entered this frame skips the rest of the physics.
                    if (state != 4)
                    {
                        acceleration = Accelerometer.GetState().Acceleration;
                        accelerationY = acceleration.Y;
                        
                        
                        // Steering grows faster than the tilt: (a + |a|·a) · 0.054 keeps the sign
                        // of a and adds a squared term. Example: a = 0.5 gives (0.5 + 0.25) ·
                        // 0.054 = 0.0405 radians per frame, and a = -0.5 gives -0.0405.
                        turnRate = (accelerationY + Math.Abs(accelerationY) * accelerationY) * 0.045f * 1.2f;

                        float tireVolume = Math.Abs(accelerationY * accelerationY * 0.3f);


                        tireVolume = 0;
                        if (tireVolume < 0f) tireVolume = 0f;
                        if (tireVolume > 0.2f) tireVolume = 0.2f;
                        if (!playSoundEffects) tireVolume = 0;

                        
                        tireSound.Volume = tireVolume;

                        // After a splash the map stops turning.
                        if (!playWaterSound)
                        {
                            mapRotation += turnRate;
                            // carRotation is only the visual tilt of the car sprite. It gains
                            // -0.14 times the tilt here and loses 20% below, so under a steady
                            // tilt it settles at four times the per-frame gain. Example: a = 0.5
                            // settles at -0.28 radians.
                            carRotation += -1.0f * accelerationY * 0.07f * 2.0f;
                        }

                        // The terrain under rotationOrigin is sampled before the car moves, so the
                        // water and off-road tests below use this frame's position.
                        pixelArrayUpdate();

                        // Stops the car on the first frame the whole history is water; the splash
                        // branch above takes over on the next frame.
                        if (pixelWater()) carspeed = 0;

                        // Off road, speed drops by 0.02 per frame, and the dirt loop is loud only
                        // while speed stays above 0.2.
                        if (pixelOffRoad())
                        {
                            carspeed -= 0.02f;
                            if (carspeed > 0.2f)
                            {
                                if (playSoundEffects) dirtSound.Volume = 0.6f;
                                else dirtSound.Volume = 0f;
                                dirtSound.Pitch = 1.0f;
                            }
                            else
                            {
                                dirtSound.Volume = 0.0f;
                            }

                            tireSound.Volume = 0.0f;
                        }
                        else
                        {
                            // On road the dirt loop fades by 40% per frame.
                            if (!playSoundEffects) dirtSound.Volume = 0f;
                            else dirtSound.Volume = dirtSound.Volume * 0.6f;
                        }



                        // carspeed ----- this is the player speed

                        carspeed *= 0.999f;
                        // Speed is held between 0 and topSpeed, or 0.98 off road, so the brake
                        // stops the car but never reverses it. With speedMultiplier 90, the
                        // display peaks at 158 on road (157.5 rounded) and 88 off road.
                        if (carspeed < 0f) carspeed = 0f;
                        if (carspeed > topSpeed) carspeed = topSpeed;
                        if (pixelOffRoad() && carspeed > topOffroadSpeed) carspeed = topOffroadSpeed;

                        carRotation = carRotation * 0.8f;

                        // Moves rotationOrigin by the speed along (-sin θ, -cos θ) in map pixels,
                        // where θ is the map rotation. After SpriteBatch rotates the map by θ,
                        // that direction points straight up the screen. Example: θ = 0 and speed 1
                        // moves one map pixel up, which at scale 6 scrolls the map 6 screen
                        // pixels.
                        rotationOrigin.X -= carspeed * (float)Math.Sin(mapRotation);
                        rotationOrigin.Y -= carspeed * (float)Math.Cos(mapRotation);
                    }

                    // Boundary check

                    if (rotationOrigin.X < 5)
                    { rotationOrigin.X = 5; carspeed = 0; }
                    // Clamping after the move keeps the next frame's pixel index in
                    // pixelArrayUpdate inside mapPixelData, and hitting an edge also stops the
                    // car.
                    if (rotationOrigin.X > map.Width - 5)
                    {
                        rotationOrigin.X = map.Width - 5; carspeed = 0;
                    }
                    if (rotationOrigin.Y < 0)
                    {
                        rotationOrigin.Y = 5; carspeed = 0;
                    }
                    if (rotationOrigin.Y > map.Height - 5)
                    {
                        rotationOrigin.Y = map.Height - 5; carspeed = 0;
                    }


                }
            }



            base.Update(gameTime);
        }

        /// <summary>
        /// Builds an opaque colour with each channel from 1 to 254, since Next(254) + 1 spans that
        /// range.
        /// </summary>
        private Color randomColor()
        {
            Color thecolor = new Color();
            Random r = new Random();
            thecolor.R = (byte)(r.Next(254) + 1);
            thecolor.G = (byte)(r.Next(254) + 1);
            thecolor.B = (byte)(r.Next(254) + 1);
            thecolor.A = 255;
            return thecolor;
        }


        /// <summary>
        /// The bounds are strict, so a touch exactly on an edge counts as outside. The region is
        /// the texture size times keyScale, which matches how drawScale draws the pedals and key
        /// with keyScale.
        /// </summary>
        private bool InRegion(Vector2 touchVector, Vector2 vector, Texture2D texture)
        {
            bool inRegion = false;

            if (touchVector.X > vector.X && touchVector.X < vector.X + (texture.Width * keyScale))
            {
                if (touchVector.Y > vector.Y && touchVector.Y < vector.Y + (texture.Height * keyScale))
                {
                    inRegion = true;
                }
            }

            return inRegion;
        }

        /// <summary>
        /// Draws into a destination rectangle of the texture size times scale, truncated to whole
        /// pixels, at v's integer position, with no rotation or origin.
        /// </summary>
        private void drawScale(Texture2D t, Vector2 v, float scale, Color c)
        {
            Rectangle rect = new Rectangle();
            rect.X = (int)v.X;
            rect.Y = (int)v.Y;
            rect.Width = (int)(t.Width * scale);
            rect.Height = (int)(t.Height * scale);
            spriteBatch.Draw(t, rect, c);
        }


        /// <summary>
        /// True only when all ten tracked samples are in the water set (161, 162, 167, 168, 169).
        /// pixelArrayUpdate maps transparent map pixels to 161, so driving onto a transparent area
        /// triggers this too. One sample outside the set is enough to return false.
        /// </summary>
        private bool pixelWater()
        {
            int i = 0;
            bool gameOver = false;
            int c = 0;

            for (i = 0; i < pixelOffRoadCount; i++)
            {
                switch (pixelOffRoadTracker[i])
                {
                    case 161: c++; break;
                    case 162: c++; break;
                    case 167: c++; break;
                    case 168: c++; break;
                    case 169: c++; break;

                }
            }
            if (c == pixelOffRoadCount) gameOver = true;

            return gameOver;

        }

        /// <summary>
        /// Shifts the history and stores the green channel of the map pixel under rotationOrigin.
        /// For ten slots, slots 9 down to 2 take the old values of slots 8 down to 1. Slot 0 is
        /// rewritten inside the loop, so slot 1 also copies the new sample and the newest sample
        /// fills slots 0 and 1. Nine calls replace the whole history.
        /// </summary>
        private void pixelArrayUpdate()
        {
            int i = 0;

            for (i = 0; i < pixelOffRoadCount - 1; i++)
            {
                pixelOffRoadTracker[pixelOffRoadCount - i - 1] = pixelOffRoadTracker[pixelOffRoadCount - i - 2];

                int newCheck = mapPixelData[(int)rotationOrigin.Y * map.Width + (int)rotationOrigin.X].G;
                // Fully transparent pixels read as 161, one of the water values.
                if (mapPixelData[(int)rotationOrigin.Y * map.Width + (int)rotationOrigin.X].A == 0) newCheck = 161;

                pixelOffRoadTracker[0] = newCheck;
            }

        }


        /// <summary>
        /// True only when none of the ten samples is in the road set (255, 0, 195, 121, 122, 123).
        /// Water values are outside that set, so water also counts as off road.
        /// </summary>
        private bool pixelOffRoad()
        {
            int i = 0;
            bool offroad = false;
            int c = 0;

            for (i = 0; i < pixelOffRoadCount; i++)
            {
                switch (pixelOffRoadTracker[i])
                {
                    case 255: break;
                    case 0: break;
                    case 195: break;
                    case 121: break;
                    case 122: break;
                    case 123: break;
                    default: c++; break;

                }
            }
            if (c == pixelOffRoadCount) offroad = true;

            return offroad;


        }

        /// <summary>
        /// Float wrappers around Math.Cos and Math.Sin, used by drawFlags.
        /// </summary>
        private float myCos(float f)
        {
             return (float)Math.Cos(f);
        }

        private float mySin(float f)
        {
            return (float)Math.Sin(f);
        }

        /// <summary>
        /// Puts the next checkpoint's flag and spinning ring on screen. The position uses the
        /// transform SpriteBatch applies to the map: the checkpoint's offset from rotationOrigin,
        /// rotated by mapRotation, scaled by mapScale and added to mapPos. Example: with rotation 0
        /// and scale 6, a checkpoint 10 map pixels right of rotationOrigin lands 60 pixels right of
        /// mapPos.
        /// </summary>
        private void drawFlags()
        {
            {
                Vector2 flagSize = new Vector2();
                flagSize.X = flag.Width / 2f;
                flagSize.Y = flag.Height / 2f;

                Vector2 ringSize = new Vector2();
                ringSize.X = ring.Width / 2f;
                ringSize.Y = ring.Height / 2f;

                        // checkpointsHit is the index of the next checkpoint to reach and is at
                        // most 8 here. The Draw that raises it to 9 calls drawFlags before
                        // checkpoint() and then switches to state 3, and drawFlags only runs in
                        // state 2.
                        int i = checkpointsHit;

                        // flagPos is updated even when the flag is not drawn, because the arrow in
                        // Draw aims at it.
                        flagPos.X = mapPos.X + mapScale * myCos(mapRotation) * (checkpoints[i].X - rotationOrigin.X) - mapScale * mySin(mapRotation) * (checkpoints[i].Y - rotationOrigin.Y);
                        flagPos.Y = mapPos.Y + mapScale * mySin(mapRotation) * (checkpoints[i].X - rotationOrigin.X) + mapScale * myCos(mapRotation) * (checkpoints[i].Y - rotationOrigin.Y);
            
                        bool drawflag = false;
                        // The start flag shows until the clock starts, and the finish flag once
                        // checkpoint 7 is timed. Any other flag shows while its predecessor is
                        // timed and it is not.
                        if (i == 0)
                        { if (checkpointTimes[0] == 0) drawflag = true; }
                        else if (i == checkpointCount - 1)
                        {
                            if (checkpointTimes[checkpointCount - 2] != 0) drawflag = true;
                        }
                        else if (checkpointTimes[i] == 0 && checkpointTimes[i - 1] != 0) drawflag = true;

                        if (drawflag)
                        {
                            spriteBatch.Draw(ring, flagPos, null, disabled, ringSpin, ringSize, 0.8f, SpriteEffects.None, 0f);
                    
                        spriteBatch.Draw(flag, flagPos, null, Color.White, 0f, flagSize, 1.0f, SpriteEffects.None, 0f);
                        // ringSpin only advances on frames where a flag is drawn, by 0.1 radians
                        // each time.
                        ringSpin += 0.1f;
                        }
            }

        }

        /// <summary>
        /// Restarts one smoke spoke at the car. Length is 150 · (0.5 + n/10) with n from 0 to 4, so
        /// 75 to 135 pixels, and the starting scale is 0.3 to 0.5.
        /// </summary>
        private void resetSpoke(int i)
        {
            smokePosition[i] = 0f;
            smokeLength[i] = smokeRadius * (0.5f + random.Next(5) / 10.0f);
            smokeSpin[i] = 0.0f;
            smokeScale[i] = 0.3f + random.Next(3) / 10.0f;
        }

        /// <summary>
        /// Draws a radial puff of swirl sprites around the car during the race. A burst runs while
        /// doneSmoke is false, and being off road re-arms it every frame. Finished spokes respawn
        /// while the car is off road and moving at 0.001 or more. The burst ends once every spoke
        /// has finished within the same frame.
        /// </summary>
        private void drawSmoke()
        {
            if (state == 2)
            {
                {

                        int i;
                        float fadeProgress = 0.0f;

                        byte smokeShade;

                        Vector2 smokeToPosition = new Vector2();
                        Vector2 smokeFromPosition = new Vector2();
                        Color smokecolor = Color.White;
                        int c = 0;

                        if (pixelOffRoad()) doneSmoke = false;

                        if (!doneSmoke)
                        {
                            for (i = 0; i < smokeSpokes; i++)
                            {
                                // Each live spoke moves 3 pixels outward, grows by 0.008 in scale
                                // and spins 0.2 radians per frame.
                                if (smokePosition[i] < smokeLength[i])
                                {
                                    smokePosition[i] += 3f;
                                    smokeScale[i] += 0.008f;
                                    smokeSpin[i] += 0.2f;

                                    // The colour starts fully transparent.
                                    smokecolor.B = 0;
                                    smokecolor.G = 0;
                                    smokecolor.R = 0;
                                    smokecolor.A = 0;

                                    // Fade is by squared progress past the inner radius. Example:
                                    // at 80% of the way out, fadeProgress = 0.64 and the colour is
                                    // 91.
                                    fadeProgress = (smokePosition[i] - smokeInnerRadius) / (smokeLength[i] - smokeInnerRadius);
                                    fadeProgress *= fadeProgress;
                                    smokeShade = (byte)(255f - (255f * fadeProgress));
                                    
                                    // Shades of exactly 0 or 255 are skipped, which leaves that
                                    // sprite invisible for the frame.
                                    if (smokeShade > 0 && smokeShade < 255)
                                    {
                                        smokecolor.B = smokeShade;
                                        smokecolor.G = smokeShade;
                                        smokecolor.R = smokeShade;
                                        smokecolor.A = smokeShade;
                                    }

                                    // Spokes are placed in screen space around carpos along fixed
                                    // angles, so they do not turn with the map.
                                    smokeToPosition.X = carpos.X + smokePosition[i] * (float)Math.Cos(smokeRotation[i]);
                                    smokeToPosition.Y = carpos.Y + smokePosition[i] * (float)Math.Sin(smokeRotation[i]);
                                    smokeFromPosition.X = swirl.Width / 2f;
                                    smokeFromPosition.Y = swirl.Height / 2f;



                                    spriteBatch.Draw(swirl, smokeToPosition, null, smokecolor, smokeSpin[i], smokeFromPosition, smokeScale[i], SpriteEffects.None, 0f);
                                }
                                else
                                {
                                    
                                    if (!pixelOffRoad() || carspeed < 0.001f) c++;
                                    else
                                    {
                                        resetSpoke(i);
                                    }
                                }

                                if (c >= smokeSpokes) doneSmoke = true;

                            }
                        }
                    }
            }
        }


        /// <summary>
        /// Draws the label on the top-left key: "..." in font2 at one offset, and any other text in
        /// font1 at another.
        /// </summary>
        private void drawButton(string s)
        {
            if (s.Equals("..."))
            {
                fontPos.X = 48f;
                fontPos.Y = 24f;
                spriteBatch.DrawString(font2, s, fontPos, Color.Black);
            }
            else
            {
                fontPos.X = 50f;
                fontPos.Y = 44f;
                spriteBatch.DrawString(font1, s, fontPos, Color.Black);
            }
        }


        /// <summary>
        /// Renders the current state and also carries game logic. In state 2 it calls checkpoint(),
        /// which records times, and it switches to state 3 at the finish. In state 3 it updates the
        /// records and saves them. Checkpoint detection therefore runs at Draw's rate rather than
        /// Update's.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            float timer;
            float dectimer;
            int reachedCheckpoint=0;

            Color backgroundcolor = new Color();
            backgroundcolor.R = 70;
            backgroundcolor.G = 100;
            backgroundcolor.B = 205;
            GraphicsDevice.Clear(backgroundcolor);

            spriteBatch.Begin();


            // The map is drawn first, rotated by mapRotation about rotationOrigin and placed at
            // mapPos, so rotationOrigin is the map point under the car.
            spriteBatch.Draw(map, mapPos, null, Color.White, mapRotation, rotationOrigin, mapScale, SpriteEffects.None, 0);

            // The car and smoke appear only in the intro and the race; flags appear only in the
            // race.
            if (state > 0 && state < 3)
            {
                if (state == 2) drawFlags();

                drawSmoke();
                spriteBatch.Draw(racecar, carpos, null, Color.White, carRotation, carRotationOrigin, carScale, SpriteEffects.None, 0);
            }

            Color mycolor;

            // Pedals look active only while racing and not sunk.
            if (state == 2 && !pixelWater()) mycolor = Color.White; else mycolor = disabled;

            
            if (state == 4 || state == 1)
            {
                drawScale(key, keypos, keyScale, disabled);
            }
            else
            {
                drawScale(key, keypos, keyScale, Color.White);
            }
            

            
    
            drawScale(keyup, keyuppos, keyScale, mycolor);
            drawScale(keydown, keydownpos, keyScale, mycolor);
            
            
            
            if (state == 0)
                {
                    drawButton("Go!");
                    fontPos.X = graphics.PreferredBackBufferWidth / 2 - title.Width / 2;
                    fontPos.Y = graphics.PreferredBackBufferHeight / 2 - title.Height / 2 - 10;


                    mycolor = Color.Black;

                    // flicker runs from 1 to 41 and wraps. Taking flicker/2, values 1–9 give
                    // yellow, 10–19 magenta, 20–29 aqua and 30–41 black, a 41-frame cycle for the
                    // title border.
                    flicker++;
                    
                    switch (flicker/2)
                    {
                        case 0: mycolor = Color.Yellow; break;
                        case 1: mycolor = Color.Yellow; break;
                        case 2: mycolor = Color.Yellow; break;
                        case 3: mycolor = Color.Yellow; break;
                        case 4: mycolor = Color.Yellow; break;
                        case 5: mycolor = Color.Magenta; break;
                        case 6: mycolor = Color.Magenta; break;
                        case 7: mycolor = Color.Magenta; break;
                        case 8: mycolor = Color.Magenta; break;
                        case 9: mycolor = Color.Magenta; break;
                        case 10: mycolor = Color.Aqua; break;
                        case 11: mycolor = Color.Aqua; break;
                        case 12: mycolor = Color.Aqua; break;
                        case 13: mycolor = Color.Aqua; break;
                        case 14: mycolor = Color.Aqua; break;
                        
                        default: mycolor = Color.Black; break;

                    }

                    if (flicker > flickerFrames*2) flicker = 0;

                    spriteBatch.Draw(titleborder, fontPos, mycolor);
                   
                   
                    spriteBatch.Draw(title, fontPos, Color.White);

                    // Version text near the bottom right. fontPos is shared by several drawing
                    // helpers, so each use sets it first.
                    fontPos.X = graphics.PreferredBackBufferWidth - 250;
                    fontPos.Y = keyuppos.Y + (keyup.Height * keyScale) - 50f;



                    Color colorv = new Color();
                    colorv.R = 30;
                    colorv.G = 30;
                    colorv.B = 30;
                    colorv.A = 255;

                   spriteBatch.DrawString(font1, "v " + versionString, fontPos, colorv);
                }

                if (state == 2)
                {

                    // The key shows "..." while driving and "Go!" after a splash, matching what a
                    // tap on it does in Update.
                    if (!playWaterSound) drawButton("...");
                    else drawButton("Go!");

                    fontPos.X = graphics.PreferredBackBufferWidth - 192;
                    fontPos.Y = 10;

                    // Speed is shown as carspeed times 90, rounded.
                    spriteBatch.DrawString(font2, Math.Round(carspeed * speedMultiplier).ToString(), fontPos, Color.Black);

                    fontPos.X = graphics.PreferredBackBufferWidth - 82;
                    fontPos.Y = 45;
                    spriteBatch.DrawString(font1, "mph", fontPos, Color.Black);


                    // The timer runs from the start crossing and truncates to tenths, so 12345 ms
                    // shows as 12.3.
                    if (checkpointTimes[0] != 0)
                    {
                        timer = (Environment.TickCount - checkpointTimes[0]) / 1000f;
                        dectimer = (timer - (int)timer) * 10;

                        if (!playWaterSound)
                        {
                            fontPos.X = 23f;
                            fontPos.Y = 126;
                            spriteBatch.DrawString(font1, ((int)timer).ToString() + "." + (int)dectimer, fontPos, Color.Black);
                            fontPos.X = 25f;
                            fontPos.Y = 150f;
                            spriteBatch.DrawString(font1, "sec", fontPos, Color.Black);
                        }

                    }


                    fontPos.X = graphics.PreferredBackBufferWidth / 2 - 150;
                    fontPos.Y = 55f;

                    // checkpoint() is called once per Draw in the race, and its return value picks
                    // the banner below.
                    reachedCheckpoint = checkpoint();
                    if (reachedCheckpoint == 0 && checkpointsHit == 1)
                    {
                        
                        showTimerText1("GO GO GO!!!");
                    }
                    else if (reachedCheckpoint > 0 && reachedCheckpoint != checkpointCount - 1)
                    {
                        // The count leaves out start and finish, hence checkpointCount - 2 = 7.
                        showTimerText1("CHECKPOINT " + reachedCheckpoint.ToString() + " of " + (checkpointCount-2).ToString());


                        // checkpointsHit is now one more than the checkpoint index. Example:
                        // reaching checkpoint 3 makes it 4 and compares times[3] - times[2] with
                        // highScores[3]. No badge is shown while highScore is 0, that is, with no
                        // stored record.
                        if (checkpointsHit > 1)
                        {
                            if (checkpointTimes[checkpointsHit - 1] - checkpointTimes[checkpointsHit - 2] < highScores[checkpointsHit-1] && highScore != 0)
                            {
                                showTimerText2("NEW BEST");
                            }
                        
                        }
                        
                    }
                    else if (pixelWater())
                    {
                        // Game over clears both banner timers so only this text shows.
                        fontPos.X = graphics.PreferredBackBufferWidth / 2 - 200;
                        fontPos.Y = 75f;
                        drawShadowString(font2, "GAME OVER", fontPos, Color.Black, Color.White);
                        timerText1 = 0;
                        timerText2 = 0;

                    }
                    else if (pixelOffRoad())
                    {
                        // OFF ROAD also cancels the checkpoint banner.
                        drawShadowString(font1, "OFF ROAD!!!", fontPos, Color.Black, Color.White);
                        timerText1 = 0;
                    }
                    else if (checkpointsHit == checkpointCount-1 && timerText1 == 0)
                    {
                        // With 8 hits, only the finish remains.
                        drawShadowString(font1, "Head for the FINISH!", fontPos, Color.Black, Color.White);
                    }

                    drawTimerText();


                    // checkpointsHit reaches 9 only through the finish. playEndSound limits this
                    // block to one run, both loops are silenced, and a race with no earlier record
                    // (highScore 0) gets no new-best highlighting on the results screen.
                    if (checkpointsHit == checkpointCount && !playEndSound)
                    {
                        playEndSound = true;
                        tireSound.Volume = 0f;
                        dirtSound.Volume = 0f;
                        if (playSoundEffects) cheer.Play();

                        didntResetSoShowNewHiScore = true;

                        if (highScore == 0)
                        {
                            didntResetSoShowNewHiScore = false;
                        }
                        state = 3;
                    }

                    // bEGIN arrow

                    Vector2 arrowSize = new Vector2();
                    arrowSize.X = arrow.Width / 2f;
                    arrowSize.Y = arrow.Height / 2f;

                    // The arrow aims from (arrowPos.X, carpos.Y + 10) toward flagPos. Atan2 gives
                    // that direction, and a fixed 1.5 is added to the angle before drawing.
                    float arrowY = carpos.Y + 10;

                    float arrowRot = 1.5f + (float)Math.Atan2(flagPos.Y - arrowY, flagPos.X - arrowPos.X);



                    // The arrow is hidden once the car has sunk.
                    if (!pixelWater()) spriteBatch.Draw(arrow, arrowPos, null, Color.White, arrowRot, arrowSize, 0.8f, SpriteEffects.None, 0f);


                    // End arrow

                }

                // This runs on every Draw in state 3, not just once. The first frame lowers
                // highScore and the leg records and saves. Later frames find the same times, which
                // are not lower, so newhigh stays false and nothing is saved again.
                if (state == 3)
                {
                    drawButton("Go!");
                    bool newhigh = false;
                    // Total race time in milliseconds from the start crossing to the finish; the
                    // resume shift has already removed pauses.
                    int total_int = checkpointTimes[checkpointCount - 1] - checkpointTimes[0];
                    if (highScore == 0 || total_int < highScore)
                    {
                        newhigh = true;
                        highScore = total_int;
                    }

                    // Leg i runs from checkpoint i-1 to i, so highScores[1..8] hold the best legs
                    // and slot 0 stays free for the total.
                    for (int i = 1; i < checkpointCount; i++)
                    {
                        if (highScores[i] == 0 || (checkpointTimes[i] - checkpointTimes[i - 1] < highScores[i]))
                        {
                            newhigh = true;
                            highScores[i] = checkpointTimes[i] - checkpointTimes[i - 1];
                        }
                    }

                    if (newhigh) saveHighScore();
                    drawHighScore(total_int);

                }

                if (state == 4)
                {
                    // The pause screen silences both loops on each frame; Update leaves them alone
                    // while paused.
                    dirtSound.Volume = 0f;
                    tireSound.Volume = 0f;

                    Vector2 buttonTextPos = new Vector2();

                    // The three pause buttons are the key texture at keyScale size, stacked 10
                    // pixels apart at x 160. pauseTapState hit-tests these same rectangles, so
                    // moving a button here also moves its touch area.
                    resetButtonPos.X = 160;

                    resetButtonPos.Y = 80;

                    resetButtonPos.Width = (int)(key.Width * keyScale);
                    resetButtonPos.Height = (int)(key.Height * keyScale);


                    if (didReset)
                        spriteBatch.Draw(key, resetButtonPos, disabled);
                    else
                        spriteBatch.Draw(key, resetButtonPos, Color.White);

                    sfxButtonPos.X = resetButtonPos.X;
                    sfxButtonPos.Y = resetButtonPos.Y + (int)(key.Height * keyScale) + 10;
                    sfxButtonPos.Width = resetButtonPos.Width;
                    sfxButtonPos.Height = resetButtonPos.Height;

                    spriteBatch.Draw(key, sfxButtonPos, Color.White);
                    // The check texture is overlaid on the sound button while effects are on.
                    if (playSoundEffects) spriteBatch.Draw(check, sfxButtonPos, Color.White);



                    resumeButtonPos.X = resetButtonPos.X;
                    resumeButtonPos.Y = sfxButtonPos.Y + (int)(key.Height * keyScale) + 10;
                    resumeButtonPos.Width = resetButtonPos.Width;
                    resumeButtonPos.Height = resetButtonPos.Height;

                    spriteBatch.Draw(key, resumeButtonPos, Color.White);



                    // Labels sit to the right of the buttons, stepping down by about one button
                    // height plus the gap.
                    buttonTextPos.X = resetButtonPos.X + resetButtonPos.Width + 10;
                    buttonTextPos.Y = 99f;

                    drawShadowString(font1, "Reset best scores", buttonTextPos, Color.Black, Color.White);
                    buttonTextPos.Y = buttonTextPos.Y + ((key.Height * keyScale) + 15f);
                    drawShadowString(font1, "Sound effects", buttonTextPos, Color.Black, Color.White);
                    buttonTextPos.Y = buttonTextPos.Y + ((key.Height * keyScale) + 13f);
                    drawShadowString(font1, "Resume", buttonTextPos, Color.Black, Color.White);

                    if (didReset)
                    {
                        buttonTextPos.X = 600f;
                        buttonTextPos.Y = 100f;
                        drawShadowString(font1, "DONE", buttonTextPos, Color.Black, Color.Aqua);

                    }

                    buttonTextPos.X = 160f;
                    buttonTextPos.Y = graphics.PreferredBackBufferHeight * 0.85f;

                    // Footer line with the version string.
                    spriteBatch.DrawString(font1, "(c) Sam Rivers - v " + versionString, buttonTextPos, Color.Black);

                }



            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Counts both banner timers down by one per Draw, never below zero, and draws each banner
        /// while its count is positive. Banner 1 is white at the top centre, banner 2 aqua
        /// mid-screen, both outlined in black.
        /// </summary>
        private void drawTimerText()
        {
            timerText1--;
            timerText2--;
            if (timerText1 < 0) timerText1 = 0;
            if (timerText2 < 0) timerText2 = 0;

            Color c1 = Color.White;
            Color c = Color.Black;
            Color c2 = Color.Aqua;
            
            Vector2 f = new Vector2();
            Vector2 f2 = new Vector2();

            f.X = graphics.PreferredBackBufferWidth / 2 - 150;
            f.Y = 55f;

            f2.X = 320f;
            f2.Y = 200f;

            if (timerText1 > 0)
            {
                drawShadowString(font1, timerTextString1, f, c, c1);
            }

            if (timerText2 > 0)
            {
                drawShadowString(font1, timerTextString2, f2, c, c2);
            }

        }

        /// <summary>
        /// Shows a message for 70 draws, about 2.3 seconds at 30 frames a second. Calling it again
        /// restarts the count and replaces the text.
        /// </summary>
        private void showTimerText1(string s)
        {
            timerText1 = timerTextMax1;
            timerTextString1 = s;
        }

        private void showTimerText2(string s)
        {
            timerText2 = timerTextMax2;
            timerTextString2 = s;
        }

        /// <summary>
        /// Outline effect: the text is drawn eight times in backColor, offset 3 pixels to the four
        /// corners and four mid-sides, then once in foreColor on top.
        /// </summary>
        private void drawShadowString(SpriteFont f, string s, Vector2 fontPos, Color backColor, Color foreColor)
        {
            Vector2 o = fontPos;

            int[] offsetx = new int[] { -3, 0, 3, -3, 0, 3, -3, 3 };
            int[] offsety = new int[] { -3, -3, -3, 3, 3, 3, 0, 0 };
            
              
            for (int i = 0; i < offsetx.Length; i++)
            {
              o.X = fontPos.X + offsetx[i];
              o.Y = fontPos.Y + offsety[i];
              

              spriteBatch.DrawString(f, s, o, backColor);
              
            }

            o.X = fontPos.X;
            o.Y = fontPos.Y;
            spriteBatch.DrawString(f, s, o, foreColor);
        }


        /// <summary>
        /// Called after state 3 has updated the records, so equality means this race set a record.
        /// Returns true when the total equals highScore or any leg equals its stored best; legs are
        /// not checked once the total matches.
        /// </summary>
        private bool areThereAnyNewHighScores(int total_int)
        {
            bool areThereAnyNewHighScores = false;
            int f=1;
             
            if (total_int == highScore) areThereAnyNewHighScores = true;

            else
            {
                while (!areThereAnyNewHighScores && f < checkpointCount)
                {
                    if (checkpointTimes[f] - checkpointTimes[f - 1] == highScores[f]) areThereAnyNewHighScores = true;
                    f++;
                }
            }

            return areThereAnyNewHighScores;

        }

        /// <summary>
        /// Lays out the results: "This Race" at x 245 and "Best Times" at x 435. Each column shows
        /// the total rounded to tenths of a second and the eight legs in rows 41 pixels apart (y
        /// 145 to 432), rounded to hundredths. Values equal to a record are drawn in aqua unless
        /// this was the first recorded race.
        /// </summary>
        private void drawHighScore(int total_int)
        {
        
            Vector2 f = new Vector2();

            if (areThereAnyNewHighScores(total_int) && didntResetSoShowNewHiScore)
            {
                f.X = 25f;
                f.Y = 200f;
                drawShadowString(font1, "NEW BEST!", f, Color.Black, Color.Aqua);
            }

            drawCups(total_int);

            fontPos.X = 245f;
            fontPos.Y = 50f;
            drawShadowString(font1, "This Race", fontPos, Color.Black, Color.White);
            fontPos.Y += 23;

            if (checkpointTimes[checkpointCount - 1] - checkpointTimes[0] == highScore && didntResetSoShowNewHiScore)
            drawShadowString(font2, Math.Round(total_int / 1000d, 1).ToString(), fontPos, Color.Aqua, Color.Black);
            else drawShadowString(font2, Math.Round(total_int / 1000d, 1).ToString(), fontPos, Color.White, Color.Black);

            fontPos.X += 35f;

            float timeAccum = 0f;
            int i = 1;
            for (i = 1; i < checkpointCount; i++)
            {
                fontPos.Y = 104 + i * 41;
                timeAccum = (checkpointTimes[i] - checkpointTimes[i - 1]) / 1000f;

                if (checkpointTimes[i] - checkpointTimes[i - 1] == highScores[i] && didntResetSoShowNewHiScore)
                drawShadowString(font1, i + " ... " + Math.Round(timeAccum, 2), fontPos, Color.Black, Color.Aqua);
                else drawShadowString(font1, i + " ... " + Math.Round(timeAccum, 2), fontPos, Color.Black, Color.White);

            }

            fontPos.X = 435f;
            fontPos.Y = 50f;
            drawShadowString(font1, "Best Times", fontPos, Color.Black, Color.Yellow);
            fontPos.Y += 23;

            if (checkpointTimes[checkpointCount - 1] - checkpointTimes[0] == highScore && didntResetSoShowNewHiScore)
            drawShadowString(font2, Math.Round(highScore / 1000d, 1).ToString(), fontPos, Color.Aqua, Color.Black);
            else drawShadowString(font2, Math.Round(highScore / 1000d, 1).ToString(), fontPos, Color.Yellow, Color.Black);

            fontPos.X += 35f;

            timeAccum = 0f;
            i = 1;
            
            for (i = 1; i < checkpointCount; i++)
            {
                fontPos.Y = 104 + i * 41;
                timeAccum = highScores[i] / 1000f;

                if (checkpointTimes[i] - checkpointTimes[i - 1] == highScores[i] && didntResetSoShowNewHiScore)
                drawShadowString(font1, Math.Round(timeAccum, 2).ToString(), fontPos, Color.Black, Color.Aqua);
                else drawShadowString(font1, Math.Round(timeAccum, 2).ToString(), fontPos, Color.Black, Color.Yellow);
            }
        }

            

        /// <summary>
        /// Picks the cup from the total race time in milliseconds: under 50 s is gold, under 65 s
        /// silver, otherwise bronze. Example: 58000 ms gives silver.
        /// </summary>
        private void drawCups(int total_int)
        {
            Vector2 cupPos = new Vector2();
            cupPos.X = graphics.PreferredBackBufferWidth - gold.Width - 80;
            cupPos.Y = 170f;

            if (total_int < 50000)
            {
                spriteBatch.Draw(gold, cupPos, Color.White);
                cupPos.X += 20;
                cupPos.Y = 300f;
                spriteBatch.DrawString(font1, "GOLD", cupPos, Color.Black);
            }
            else if (total_int < 65000)
            {
                spriteBatch.Draw(silver, cupPos, Color.White);
                cupPos.X += 10;
                cupPos.Y = 300f;
                spriteBatch.DrawString(font1, "SILVER", cupPos, Color.Black);
            }
            else
            {
                spriteBatch.Draw(bronze, cupPos, Color.White);
                cupPos.X += 10;
                cupPos.Y = 300f;
                spriteBatch.DrawString(font1, "BRONZE", cupPos, Color.Black);
            }



        }

        /// <summary>
        /// Copies highScore into slot 0 and writes all nine slots as 4-byte integers, 36 bytes in
        /// total, replacing any earlier file. Initialize reads them back in the same order.
        /// </summary>
        private void saveHighScore()
        {
            // Obtain the isolated store for this application.
            using (IsolatedStorageFile savegameStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = savegameStorage.CreateFile(SAVEFILENAME))
                {
                    if (stream != null)
                    {


                        highScores[0] = highScore;




                        for (int i = 0; i < checkpointCount; i++)
                        {
                            byte[] b = BitConverter.GetBytes(highScores[i]);
                            stream.Write(b, 0, b.Length);
                        }
                        stream.Close();
                    }
                }
            }
        }


        // VARIOUS GLOBAL STUFFS

        private static string versionString = "1.0.0";
        private Vector3 acceleration;
        /// <summary>
        /// Length of the terrain history read by pixelWater and pixelOffRoad; both need every entry
        /// to agree.
        /// </summary>
        private static int pixelOffRoadCount = 10;
        /// <summary>
        /// Covers the start (0), seven checkpoints (1–7) and the finish (8), which shares the
        /// start's position; it is also the number of saved record slots.
        /// </summary>
        private static int checkpointCount = 9;

        private IsolatedStorageFile savegameStorage = IsolatedStorageFile.GetUserStoreForApplication();
        /// <summary>
        /// File name in the application's isolated store where the records are kept.
        /// </summary>
        private string SAVEFILENAME = "CheckpointRacingHiScores";
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        private static AdGameComponent adGameComponent;
        private static DrawableAd bannerAd;


        private Texture2D map;
        private Texture2D racecar;
        private Texture2D keyup;
        private Texture2D keydown;

        private Texture2D key;
        private Texture2D flag;
        private Texture2D swirl;
        private Texture2D title;
        private Texture2D titleborder;

        private Texture2D gold;
        private Texture2D silver;
        private Texture2D bronze;
        private Texture2D arrow;
        private Texture2D check;
        private Texture2D ring;

        SoundEffect chime;
        SoundEffect dirt;
        SoundEffect tire;
        SoundEffect water;
        SoundEffect cheer;
        SoundEffect tap;
        
        SoundEffectInstance dirtSound;
        SoundEffectInstance tireSound;

        private Random random;

        SpriteFont font1;
        SpriteFont font2;

        private int resetButtonCount = 0;

        private int timerText1=0;
        private int timerText2=0;

        private int timerTextMax1=70;
        private int timerTextMax2=70;

        private string timerTextString1="";
        private string timerTextString2="";

        /// <summary>
        /// Terrain lookup copy of the map texture, filled once in LoadContent.
        /// </summary>
        private Color[] mapPixelData;
        
        /// <summary>
        /// mapScale zooms from 1 to correctScale during the intro and stays there while racing.
        /// </summary>
        float mapScale;
        float correctScale;
        
        /// <summary>
        /// Map-texture point drawn under the car, which is the car's position on the track; Update
        /// moves it and checkpoint() measures from it.
        /// </summary>
        private Vector2 rotationOrigin = new Vector2();
        private Vector2 carRotationOrigin = new Vector2();
        /// <summary>
        /// Screen position of the car sprite, fixed once the intro ends.
        /// </summary>
        private Vector2 carpos = new Vector2();
        private Vector2 keyuppos = new Vector2();
        private Vector2 keydownpos = new Vector2();
        private Vector2 keypos = new Vector2();
        private Vector2 fontPos = new Vector2();
        private Vector2 mapPos = new Vector2();
        /// <summary>
        /// TickCount taken when the pause menu opened, used to shift checkpoint times on resume.
        /// </summary>
        private int pauseTimer=0;

        /// <summary>
        /// Recent terrain samples, newest at index 0, filled by pixelArrayUpdate.
        /// </summary>
        int[] pixelOffRoadTracker = new int[pixelOffRoadCount];

        private string errorString = "";


        private float accelerationY = 0f;

        /// <summary>
        /// playEndSound makes the finish handling run once per race; playWaterSound marks that the
        /// car has sunk this race and stops steering.
        /// </summary>
        private bool playEndSound = false;
        private bool playWaterSound = false;
        private bool playSoundEffects = true;
        Color disabled;


        /// <summary>
        /// Scale for the key and pedal sprites and for their touch areas.
        /// </summary>
        private float keyScale = 2f;
        /// <summary>
        /// Pause button rectangles, written by Draw in state 4 and read by pauseTapState.
        /// </summary>
        private Rectangle resetButtonPos = new Rectangle();
        private Rectangle sfxButtonPos = new Rectangle();
        private Rectangle resumeButtonPos = new Rectangle();

        private Vector2[] checkpoints = new Vector2[checkpointCount];
        private float[] checkpointAngles = new float[checkpointCount];
        private float[] checkpointDistances = new float[checkpointCount];
        /// <summary>
        /// TickCount in milliseconds for each checkpoint; 0 means not reached.
        /// </summary>
        private int[] checkpointTimes = new int[checkpointCount];
        /// <summary>
        /// Records in milliseconds: slot 0 is the best total and slot i the best leg from i-1 to i;
        /// 0 means no record.
        /// </summary>
        private int[] highScores = new int[checkpointCount];
        
        /// <summary>
        /// Best total race time in milliseconds; 0 means no record.
        /// </summary>
        private int highScore = 0;
        /// <summary>
        /// Number of checkpoints timed this race, which is also the index of the next one.
        /// </summary>
        private int checkpointsHit = 0;

        private float carScale = 0.5f;


        /// <summary>
        /// Factor from carspeed to the displayed speed.
        /// </summary>
        private float speedMultiplier = 90f;
        private float topSpeed = 1.75f;
        private float topOffroadSpeed = 0.98f;

        /// <summary>
        /// didReset marks that the records were cleared during this pause;
        /// didntResetSoShowNewHiScore is false when the finished race had no earlier record, which
        /// turns off the aqua highlighting.
        /// </summary>
        bool didReset = false;
        bool didntResetSoShowNewHiScore = true;

        private float carRotation = 0f;
        private float mapRotation = 0f;
        private float carspeed = 0f;
        /// <summary>
        /// 0 title, 1 intro zoom, 2 racing, 3 results, 4 pause.
        /// </summary>
        private int state = 0;



        /// <summary>
        /// flicker counts title frames and wraps above flickerFrames * 2.
        /// </summary>
        int flickerFrames = 20;
        int flicker = 0;

        float ringSpin = 0f;

        private Vector2 flagPos = new Vector2();
        private Vector2 arrowPos = new Vector2();


        /// <summary>
        /// Number of smoke sprites in one burst; all smoke arrays are indexed by spoke.
        /// </summary>
        private static int smokeSpokes = 20;

        float[] smokePosition = new float[smokeSpokes];
        float[] smokeLength = new float[smokeSpokes];
        float[] smokeRotation = new float[smokeSpokes];
        float[] smokeSpin = new float[smokeSpokes];
        float[] smokeScale = new float[smokeSpokes];

        /// <summary>
        /// The fade starts at smokeInnerRadius, and smokeRadius sets the spoke lengths in
        /// resetSpoke.
        /// </summary>
        float smokeInnerRadius = 20f;
        float smokeRadius = 150f;

        /// <summary>
        /// True when no smoke burst is running.
        /// </summary>
        bool doneSmoke = true;
        
    }
}
