/*
 * Drives an antenna tilt subunit through one test movement per call, using the DUT's
 * ProcessingStatus as a state machine that the same method moves through on repeated calls.
 * FastSetTilt picks a target from the moving-range mode and the parity of TestedMovements, sends a
 * Set command with speeds and a little-endian target, then on later calls polls until the device
 * stops, fails or times out. FindRange routes to FindRange1 once both MovedToEndPosition flags are
 * set, and otherwise to SetEndPositionAfterFindRange, which drives the tilt to its end position
 * with MoveSingleDirection. All three merge their outcome into the shared a.Result.
 */
namespace Swap_Configuration.TestTilt
{
	using System;
	using System.Collections.Generic;
	using static CSLog.Output;
	using static Global;
	using Swap_Configuration.AntennaFactorySoftware;

	public partial class SharedScript
	{
		
		//IST_SCRPT_00175
		//IST_SCRPT_00176
		//IST_SCRPT_00177
		//IST_SCRPT_00178
		//IST_SCRPT_00179
		//IST_SCRPT_00180
		//IST_SCRPT_00181
		//IST_SCRPT_00182
		//IST_SCRPT_00183
		//IST_SCRPT_00184
		//IST_SCRPT_00185
		//IST_SCRPT_00186
		public static TestResult FastSetTilt(List<object> args)
		{
			// Only args[0] is read, and it must be a ShareScriptArgs or the cast throws.
			ShareScriptArgs a = (ShareScriptArgs)args[0];
			TestResult result = new TestResult(TestResult.enumTestStatus.Pass);
			uint tempMaxMovePosition = 0;
			uint tempMinMovePosition = 0;
			uint tempRandom = 0;
			Swap_Configuration.AISG.Device d = null;
			DUT dut = null;
			Subunit tilt = null;
			try {
			
				// Parse system object for DUT/Tilt
				foreach(DUT dutEntry in a.system.DUTs)
				{
					// Matches the DUT by DeviceID; the first match wins.
					if (dutEntry.Information.DeviceID == a.DeviceID){
						dut = dutEntry;
						break;
					}
				}
				foreach(Subunit subunitEntry in dut.Subunits)
				{
					if (subunitEntry.Information.SubunitNr == a.SubunitNr) {
						tilt = subunitEntry;
						// The failure trace is cleared on every call, including polling calls, so
						// it only ever holds trace text from the current call.
						tilt.FailedAISGTrace = String.Empty;
						break;
					}
				}
				if (tilt == null) {
					result.AddResult(LogTest.Error("Subunit " + a.SubunitNr + " not found in system."));
					return result;
				}
				
				string tempAISGTrace = String.Empty;

				// Set the tilt
				if(dut.ProcessingStatus == enumProcessingStatus.ReadyForTesting){
					// ReadyForTesting is the first step of a move: prerequisites, target
					// selection, baseline readings and the Set command all happen in this one
					// call.
					result.UpdateResult(testPrerequisites(ref d, a.DeviceID));
					if(result.status==TestResult.enumTestStatus.Pass){
						
						if (d!=null && dut!=null && tilt!=null) {
							SendVendorCommand(a, (byte)AISG.Logger.enumProprietary.Ping);
							if(result.status==TestResult.enumTestStatus.Pass){
								// Send query command 0x60 to double check the device is existed 
								var qRet = SendVendorCommand(a, (byte)AISG.Logger.enumProprietary.QueryAntennaType);
								 if(qRet.status !=TestResult.enumTestStatus.Pass){
								 	AISG.AISGPoller.getSharedInstance().pollDevice(d);
								 }
							}
							// Snapshots the jam-retry counter before the move; the matching After
							// snapshot is taken at Stop for the listed product types.
							tilt.Information.MotorJamRetriesBefore = tilt.MotorJamRetries;
						}
						
						// Per-move state is reset here so that telemetry, encoder readings and
						// end-position flags from a previous movement never carry over.
						tilt.TargetPosition = 0;
						dut.ActiveTelemetry.Clear();
						dut.IdleTelemetry.Clear();
						dut.EncoderBefore.Clear();
						dut.EncoderAfter.Clear();
						tilt.MovedToEndPosition = false;
						dut.MovedToEndPosition = false;

						Random rnd = new Random();
						// Random.Next excludes its upper bound, so the random target lies in
						// [MinTilt, MaxTilt − 1]; for example, MinTilt 0 and MaxTilt 100 gives 0
						// to 99.
						tempRandom = (uint)rnd.Next((int)tilt.Information.MinTilt,(int)tilt.Information.MaxTilt);
						
						// The custom limits apply only when they fall inside the device range, and
						// each falls back to the device limit otherwise. With MinTilt 0, MaxTilt
						// 100 and CustomMax 120, the max is 100. CustomMax must be above MinTilt
						// and CustomMin below MaxTilt.
						if( tilt.TestParam.MovingRange.ToUpper() == "CUSTOM") {
							tempMaxMovePosition = (tilt.TestParam.CustomMax <= tilt.Information.MaxTilt && 
							                       tilt.TestParam.CustomMax > tilt.Information.MinTilt) ? tilt.TestParam.CustomMax : tilt.Information.MaxTilt;
							tempMinMovePosition = (tilt.TestParam.CustomMin < tilt.Information.MaxTilt && 
							                       tilt.TestParam.CustomMin >= tilt.Information.MinTilt ) ? tilt.TestParam.CustomMin : tilt.Information.MinTilt;
						} else {
							tempMaxMovePosition = tilt.Information.MaxTilt;
							tempMinMovePosition = tilt.Information.MinTilt;
						}
						
						switch(tilt.TestParam.MovingRange.ToUpper()) {
							// CUSTOMR alternates by parity: an even TestedMovements count goes to
							// a random target, and an odd count goes to the configured end
							// position and marks the end reached. If EndOfPosition matches none of
							// the three cases, the random target stays.
							case "CUSTOMR" :
								tilt.TargetPosition = tempRandom;
								if( tilt.TestedMovements % 2 == 1) {
									switch(tilt.TestParam.EndOfPosition.ToUpper()) {
										case "MIN":
											tilt.TargetPosition = tempMinMovePosition;
											break;
										case "MAX":
											tilt.TargetPosition = tempMaxMovePosition;
											break;
										case "VALUE":
											tilt.TargetPosition = tilt.TestParam.EndValue;
											break;
									}
									tilt.MovedToEndPosition = true;
									dut.MovedToEndPosition = true;
								}
								break;
								
							// Random distance, 10 units per movement
							case "RANDOMDIST" :
								// RANDOMDIST steps 10 units per movement toward the current
								// direction. On reaching a limit it clamps to that limit and
								// reverses, and marks the end reached unless EndOfPosition names
								// the opposite end.
								uint tempDist = 0;
								// If close to MAX
								if( tilt.MoveToMax) {
									// Example: CurrentTilt 95 and max 100 gives 105 ≥ 100, so the
									// target becomes 100 and the direction flips to min.
									if( (int)(tilt.Information.CurrentTilt + 10) >= (int)tempMaxMovePosition) {
										tempDist = tempMaxMovePosition;
										tilt.MoveToMax = false;
										if( ! tilt.TestParam.EndOfPosition.ToUpper().Contains("MIN")) {
											// Set up destination of RANDOM DIST test
											tilt.MovedToEndPosition = true;
											dut.MovedToEndPosition = true;
										}
									} else {
										tempDist = tilt.Information.CurrentTilt + 10;
									}
								} else {
									// Comparing as int keeps CurrentTilt − 10 from wrapping to a
									// huge unsigned value when CurrentTilt is below 10; it
									// compares as negative and clamps to the min.
									if( (int)(tilt.Information.CurrentTilt - 10) <= (int)tempMinMovePosition) {
										tempDist = tempMinMovePosition;
										tilt.MoveToMax = true;
										if( ! tilt.TestParam.EndOfPosition.ToUpper().Contains("MAX")) {
											// Set up destination of RANDOM DIST test
											tilt.MovedToEndPosition = true;
											dut.MovedToEndPosition = true;
										}
									} else {
										tempDist = tilt.Information.CurrentTilt - 10;
									}
								}
								tilt.TargetPosition = tempDist;
								break;
								
							case "CUSTOM" :
								// Odd counts go to max and even counts go to min. Because
								// TestedMovements increments once per stopped move, successive
								// calls sweep between the two limits. The end flag is set when the
								// leg lands on the end named in EndOfPosition.
								if( tilt.TestedMovements % 2 == 1 ) {
									tilt.TargetPosition = tempMaxMovePosition;
									if( tilt.TestParam.EndOfPosition.ToUpper().Contains("MAX")) {
										tilt.MovedToEndPosition = true;
										dut.MovedToEndPosition = true;
									}
								} else {
									tilt.TargetPosition = tempMinMovePosition;
									if( tilt.TestParam.EndOfPosition.ToUpper().Contains("MIN")) {
										tilt.MovedToEndPosition = true;
										dut.MovedToEndPosition = true;
									}
								}	
								break;
							default :
								// Identical alternation to CUSTOM, except that the limits are
								// always the full device range because the clamping above only ran
								// for CUSTOM.
								if( tilt.TestedMovements % 2 == 1 ) {
									tilt.TargetPosition = tempMaxMovePosition;
									if( tilt.TestParam.EndOfPosition.ToUpper().Contains("MAX")) {
										tilt.MovedToEndPosition = true;
										dut.MovedToEndPosition = true;
									}
								} else {
									tilt.TargetPosition = tempMinMovePosition;
									if( tilt.TestParam.EndOfPosition.ToUpper().Contains("MIN")) {
										tilt.MovedToEndPosition = true;
										dut.MovedToEndPosition = true;
									}
								}
								break;					
						}
						
						// Read idle telemetry
						TestResult idleRet = SendVendorCommand(a, (byte)AISG.Logger.enumProprietary.ReadAISG2InternalTelemetry);
						// Idle values are copied out of dut.Information.Telemetry only when the
						// read passes; otherwise IdleTelemetry stays cleared from above.
						if(idleRet.status==TestResult.enumTestStatus.Pass){
							dut.IdleTelemetry.AISG1Volt = dut.Information.Telemetry.AISG1Volt ;
							dut.IdleTelemetry.Current = dut.Information.Telemetry.Current ;
							dut.IdleTelemetry.OrdVolt = dut.Information.Telemetry.OrdVolt ;
							dut.IdleTelemetry.ProtocolMode = dut.Information.Telemetry.ProtocolMode ;
							dut.IdleTelemetry.Temp = dut.Information.Telemetry.Temp ;	
						}

						// Arms a one-shot active-telemetry read that the Moving state performs
						// after 15 seconds of motion.
						dut.MeasActiveTelemetry = true;
						
						// Encoder statistics are read only for these product numbers and only when
						// the device reports encoder support. A failed read or a failing status
						// check stops the move from being sent below.
						if ( ( d.ProdNr.ToUpper().Contains("AFU-935-0")|| d.ProdNr.ToUpper().Contains("AFU-955-0")) && d.SupportedEncoder()) {
							TestResult r = SendVendorCommand(a, (byte)AISG.Logger.enumProprietary.READ_ENCODER_STATISTICS);
							if( r.status == TestResult.enumTestStatus.Fail) {
								result.UpdateResult(r);
							} else {
								dut.EncoderBefore.AbsolutePosition = dut.Information.Encoder.AbsolutePosition;
								dut.EncoderBefore.DirectionSetting = dut.Information.Encoder.DirectionSetting;
								dut.EncoderBefore.RelativePosition = dut.Information.Encoder.RelativePosition;
								dut.EncoderBefore.Status = dut.Information.Encoder.Status;
								dut.EncoderBefore.ZeroPositionReading = dut.Information.Encoder.ZeroPositionReading;
								TestResult encoderCheck = CheckEncoderStatisticsStatus(dut.EncoderBefore);
								if( encoderCheck.status == TestResult.enumTestStatus.Fail) {
									result.UpdateResult(encoderCheck);
								}
							}
						}

						if(result.status==TestResult.enumTestStatus.Pass){
							// Record time-stamp before start
							dut.MoveStartTime = System.DateTime.Now;
							// Payload is index speed, drive speed, then the target low byte and
							// high byte. A target of 300 gives 0x2C, 0x01. Only the lower 16 bits
							// of the target are sent.
							dut.DeliveryParam = new byte[]{(byte)tilt.TestParam.IndexMotorSpeed, (byte)tilt.TestParam.DriveMotorSpeed,
								(byte)(tilt.TargetPosition & 0x00FF), (byte)((tilt.TargetPosition >> 8) & 0x00FF)};

							result.UpdateResult(SendVendorCommandScript(d, dut, tilt, (byte)AISG.Logger.enumProprietary.Set,ref tempAISGTrace,true));


						}
						
						// If the Set failed, or the device is already not busy, the move ends in
						// this same call. The Stop block below then runs immediately instead of on
						// a later poll.
						if(result.status==TestResult.enumTestStatus.Fail|| !d.Busy){
							if(tempAISGTrace!=null && tempAISGTrace!=String.Empty) tilt.FailedAISGTrace +=tempAISGTrace;
							dut.ProcessingStatus = enumProcessingStatus.Stop;
						}else{
							dut.ProcessingStatus = enumProcessingStatus.Moving;
						}
					}

				}else if(dut.ProcessingStatus == enumProcessingStatus.Moving){
					// Moving state: each call polls progress without a full prerequisite poll.
					result.UpdateResult(testPrerequisitesNoPolling(ref d, a.DeviceID));
					
					// After at least 15 seconds of motion, Busy is dropped briefly so a telemetry
					// read can be inserted. Busy is then restored, and the flag is cleared so this
					// happens once per move.
					if(result.status==TestResult.enumTestStatus.Pass && (System.DateTime.Now - dut.MoveStartTime).TotalSeconds >= 15 && dut.MeasActiveTelemetry) {
						d.Busy = false;

						TestResult ar = InsertVendorCommandInProcessing(d, dut, tilt, (byte)AISG.Logger.enumProprietary.ReadAISG2InternalTelemetry);
						if( ar.status == TestResult.enumTestStatus.Pass) {
							dut.ActiveTelemetry.AISG1Volt = dut.Information.Telemetry.AISG1Volt ;
							dut.ActiveTelemetry.Current = dut.Information.Telemetry.Current ;
							dut.ActiveTelemetry.OrdVolt = dut.Information.Telemetry.OrdVolt ;
							dut.ActiveTelemetry.ProtocolMode = dut.Information.Telemetry.ProtocolMode ;
							dut.ActiveTelemetry.Temp = dut.Information.Telemetry.Temp ;	
						}
						d.Busy = true;
						dut.MeasActiveTelemetry = false;
					}
					
					if(result.status==TestResult.enumTestStatus.Pass){
						TestResult retTestResult = new TestResult(TestResult.enumTestStatus.Pass);
						// Up to three Set polls are made. A motor-jam failure on the first two
						// attempts is swallowed and retried, while any other outcome, or a jam on
						// the third attempt, ends the loop and is kept.
						for( int i = 0; i < 3; i++) {
							retTestResult = SendVendorCommandScript(d, dut, tilt, (byte)AISG.Logger.enumProprietary.Set,ref tempAISGTrace,true);
							if( retTestResult.status == TestResult.enumTestStatus.Fail && 
							   retTestResult.results.Contains(StringTable.SCMotorJamDetected) && i < 2) {
								// do nothing, continue
								retTestResult = new TestResult(TestResult.enumTestStatus.Pass);
							} else {
								break;
							}
						}
						result.UpdateResult(retTestResult);
						
						// The timeout is measured from MoveStartTime, which is set once when the
						// move starts, so it covers the whole movement across all polling calls.
						if((System.DateTime.Now - dut.MoveStartTime).TotalSeconds>dut.TimeoutSec){
							TestResult tempError = new TestResult(TestResult.enumTestStatus.Fail,StringTable.AFSMoveTimedOut);
							result.UpdateResult(tempError);
						}
					}
					if(result.status==TestResult.enumTestStatus.Fail|| !d.Busy){
						if(tempAISGTrace!=null && tempAISGTrace!=String.Empty) tilt.FailedAISGTrace +=tempAISGTrace;
						dut.ProcessingStatus = enumProcessingStatus.Stop;
					}else{
						dut.ProcessingStatus = enumProcessingStatus.Moving;
					}
				}
			
				// End of Test Procedure
				if(dut.ProcessingStatus == enumProcessingStatus.Stop){
					
					// Stop handling runs in whichever call reached Stop. The post-move existence
					// check and jam-retry snapshot apply only to these product types.
					if ( dut.Information.ProductType.ToUpper().Contains("AFU-935-0")|| dut.Information.ProductType.ToUpper().Contains("AFU-955-0")) {
						if(result.status==TestResult.enumTestStatus.Pass){
							// Send query command 0x60 to double check the device is existed 
							var qRet = SendVendorCommand(a, (byte)AISG.Logger.enumProprietary.QueryAntennaType);
							 if(qRet.status !=TestResult.enumTestStatus.Pass){
							 	AISG.AISGPoller.getSharedInstance().pollDevice(d);
							 }
						}
						tilt.Information.MotorJamRetriesAfter = tilt.MotorJamRetries;
					}
					
					// Sent on every stop; only its failure is merged into the result.
					TestResult stopRet = SendVendorCommand(a, (byte)AISG.Logger.enumProprietary.MoveSingleDirectionDisableAutoReset);
					if( stopRet.status == TestResult.enumTestStatus.Fail) {
						result.UpdateResult(stopRet);
					}

					// The post-move encoder read mirrors the pre-move one, filling EncoderAfter so
					// both snapshots exist for the records.
					if ( ( d.ProdNr.ToUpper().Contains("AFU-935-0")|| d.ProdNr.ToUpper().Contains("AFU-955-0")) && d.SupportedEncoder()) {
						TestResult ase = SendVendorCommand(a, (byte)AISG.Logger.enumProprietary.READ_ENCODER_STATISTICS);
						if( ase.status == TestResult.enumTestStatus.Fail) {
							result.UpdateResult(ase);
						} else {
							dut.EncoderAfter.AbsolutePosition = dut.Information.Encoder.AbsolutePosition;
							dut.EncoderAfter.DirectionSetting = dut.Information.Encoder.DirectionSetting;
							dut.EncoderAfter.RelativePosition = dut.Information.Encoder.RelativePosition;
							dut.EncoderAfter.Status = dut.Information.Encoder.Status;
							dut.EncoderAfter.ZeroPositionReading = dut.Information.Encoder.ZeroPositionReading;
							
							TestResult ba = CheckEncoderStatisticsStatus(dut.EncoderAfter);
							if( ba.status == TestResult.enumTestStatus.Fail) {
								result.UpdateResult(ba);
							}
						}
					}
				}
			} catch (Exception e) {
				// Exceptions become an error result, and the finally block still records and
				// finalises the move.
				result.UpdateResult(LogTest.Error(e.Message));
			}finally{
				// On failure, a RANDOMDIST sweep is ended by marking both end flags, so the next
				// FindRange call takes the FindRange1 branch.
				if(result.status==TestResult.enumTestStatus.Fail && tilt!=null){
					
					if( tilt.TestParam.MovingRange.ToUpper() == "RANDOMDIST") {
						tilt.MovedToEndPosition = true;
						dut.MovedToEndPosition = true;
					}
					
					tilt.TemporaryMovementCouters = string.Empty;
					
					// A reset is sent only for AQU product types other than AQU32, and only while
					// the device is present and responding; the AISG trace is saved for that
					// product group even when no reset is sent.
					if(dut.Information.ProductType.ToUpper().Contains("AQU") && !dut.Information.ProductType.ToUpper().Contains("AQU32")){
						if(d!=null&& !d.NotResponding && !d.Disconnected && dut!=null&&tilt!=null){
							// Only reset the tilt when being in test.
							SendVendorCommand(a, (byte)AISG.Logger.enumProprietary.Reset);
						}
						SaveAISGTrace();


					}
					// With FailureLogOnly, records are written here for failures only. The block
					// below writes them only when FailureLogOnly is off, so a failed move is never
					// recorded twice.
					if(Global.globalSettings.FailureLogOnly) {
						AddedTestRecord(a.system, dut, tilt, result);
						AddTelemRecord(a.system, dut, tilt, result);
					}
					// Forcing Stop on failure makes the block below count the movement and stamp
					// its end time.
					dut.ProcessingStatus = enumProcessingStatus.Stop;
				}
				
				if(tilt!=null && dut.ProcessingStatus == enumProcessingStatus.Stop){
					if(!Global.globalSettings.FailureLogOnly) {
						AddedTestRecord(a.system, dut, tilt, result);
						AddTelemRecord(a.system, dut, tilt, result);
					}
					dut.MoveEndTime = System.DateTime.Now;
					// Incrementing only on Stop flips the parity that chooses min or max for the
					// next movement.
					tilt.TestedMovements++;
				}
				// Merges this call's outcome into the shared aggregate result held by the caller's
				// args.
				a.Result.UpdateResult(result);
			}
			return result;
		}
		
		//IST_SCRPT_00196
		//IST_SCRPT_00197
		//IST_SCRPT_00198
		//IST_SCRPT_00199
		//IST_SCRPT_00200
		//IST_SCRPT_00201
		//IST_SCRPT_00202
		//IST_SCRPT_00203
		//IST_SCRPT_00204
		//IST_SCRPT_00205
		//IST_SCRPT_00206
		public static TestResult FindRange(List<object> args)
		{
			// FindRange only reads the end-position flags; the actual work is done by the method
			// it dispatches to.
			ShareScriptArgs a = (ShareScriptArgs)args[0];
			TestResult result = new TestResult(TestResult.enumTestStatus.Pass);
			
			// Parse system object for DUT/Tilt
			DUT dut = null;
			Subunit tilt = null;
			foreach(DUT dutEntry in a.system.DUTs)
			{
				if (dutEntry.Information.DeviceID == a.DeviceID){
					dut = dutEntry;
					break;
				}
			}
			foreach(Subunit subunitEntry in dut.Subunits)
			{
				if (subunitEntry.Information.SubunitNr == a.SubunitNr) {
					tilt = subunitEntry;
					tilt.FailedAISGTrace = String.Empty;
					break;
				}
			}
			if (tilt == null) {
				result.AddResult(LogTest.Error("Subunit " + a.SubunitNr + " not found in system."));
				return result;
			}
			
			// Both flags must be set, so the end-position move runs whenever either the subunit or
			// the DUT has not yet reached its end.
			if( tilt.MovedToEndPosition && dut.MovedToEndPosition) {
				return FindRange1(args);
			} else {
				return SetEndPositionAfterFindRange(args);
			}
		}
		
		//IST_SCRPT_00208
		//IST_SCRPT_00209
		//IST_SCRPT_00210
		//IST_SCRPT_00211
		//IST_SCRPT_00212
		//IST_SCRPT_00213
		//IST_SCRPT_00214
		//IST_SCRPT_00215
		public static TestResult SetEndPositionAfterFindRange(List<object> args)
		{
			ShareScriptArgs a = (ShareScriptArgs)args[0];
			TestResult result = new TestResult(TestResult.enumTestStatus.Pass);
			Swap_Configuration.AISG.Device d = null;
			DUT dut = null;
			Subunit tilt = null;
			
			// Parse system object for DUT/Tilt
			foreach(DUT dutEntry in a.system.DUTs)
			{
				if (dutEntry.Information.DeviceID == a.DeviceID){
					dut = dutEntry;
					break;
				}
			}
			foreach(Subunit subunitEntry in dut.Subunits)
			{
				if (subunitEntry.Information.SubunitNr == a.SubunitNr) {
					tilt = subunitEntry;
					tilt.FailedAISGTrace = String.Empty;
					break;
				}
			}
			if (tilt == null) {
				result.AddResult(LogTest.Error("Subunit " + a.SubunitNr + " not found in system."));
				return result;
			}
			
			try {
			
				string tempAISGTrace = String.Empty;
				
				// Move the tilt
				if(dut.ProcessingStatus == enumProcessingStatus.ReadyForTesting){
					// The same two-state pattern as FastSetTilt: the first call sets the target
					// and starts the move, and later calls poll it until Stop.
					result.UpdateResult(testPrerequisites(ref d, a.DeviceID));
					if(result.status==TestResult.enumTestStatus.Pass){
												
						// Move to min or max position
						if( tilt.TestParam.EndOfPosition.ToUpper().Contains("MIN")) {
							if( tilt.TestParam.MovingRange.ToUpper() == "CUSTOM" ) {
								tilt.TargetPosition = tilt.TestParam.CustomMin;
							} else {
								tilt.TargetPosition = tilt.Information.MaxRetractedSensorPosition;
							}
						} else if( tilt.TestParam.EndOfPosition.ToUpper().Contains("MAX")) {
							if( tilt.TestParam.MovingRange.ToUpper() == "CUSTOM" ) {
								tilt.TargetPosition = tilt.TestParam.CustomMax;
							} else {
								tilt.TargetPosition = tilt.Information.MaxExtendedSensorPosition;
							}
						} else if( tilt.TestParam.EndOfPosition.ToUpper().Contains("VALUE")) {
							tilt.TargetPosition = tilt.TestParam.EndValue;
						}
						
						if(result.status==TestResult.enumTestStatus.Pass){
							// Record time-stamp before start
							dut.MoveStartTime = System.DateTime.Now;
							// Unlike Set, this payload carries only the target's low and high
							// bytes, with no speed bytes.
							dut.DeliveryParam = new byte[]{ (byte)(tilt.TargetPosition & 0x00FF), (byte)((tilt.TargetPosition >> 8) & 0x00FF)};
							result.UpdateResult(SendVendorCommandScript(d, dut, tilt, (byte)AISG.Logger.enumProprietary.MoveSingleDirection,ref tempAISGTrace,true));
						}
						
						
						if(result.status==TestResult.enumTestStatus.Fail|| !d.Busy){
							if(tempAISGTrace!=null && tempAISGTrace!=String.Empty) tilt.FailedAISGTrace +=tempAISGTrace;
							dut.ProcessingStatus = enumProcessingStatus.Stop;
						}else{
							dut.ProcessingStatus = enumProcessingStatus.Moving;
						}
					}
				}else if(dut.ProcessingStatus == enumProcessingStatus.Moving){
					result.UpdateResult(testPrerequisitesNoPolling(ref d, a.DeviceID));
					
					if(result.status==TestResult.enumTestStatus.Pass){
						
						TestResult retTestResult = new TestResult(TestResult.enumTestStatus.Pass);
						// Uses the same three-attempt motor-jam retry as FastSetTilt, applied here
						// to MoveSingleDirection polls.
						for( int i = 0; i < 3; i++) {
							retTestResult = SendVendorCommandScript(d, dut, tilt, (byte)AISG.Logger.enumProprietary.MoveSingleDirection,ref tempAISGTrace,true);
							if( retTestResult.status == TestResult.enumTestStatus.Fail && 
							   retTestResult.results.Contains(StringTable.SCMotorJamDetected) && i < 2) {
								// do nothing, continue
								retTestResult = new TestResult(TestResult.enumTestStatus.Pass);
							} else {
								break;
							}
						}
						result.UpdateResult(retTestResult);

						if((System.DateTime.Now - dut.MoveStartTime).TotalSeconds>dut.TimeoutSec){
							TestResult tempError = new TestResult(TestResult.enumTestStatus.Fail,StringTable.AFSMoveTimedOut);
							result.UpdateResult(tempError);
						}
					}
					if(result.status==TestResult.enumTestStatus.Fail|| !d.Busy){
						if(tempAISGTrace!=null && tempAISGTrace!=String.Empty) tilt.FailedAISGTrace +=tempAISGTrace;
						dut.ProcessingStatus = enumProcessingStatus.Stop;
					}else{
						dut.ProcessingStatus = enumProcessingStatus.Moving;
					}
				}
			
			} catch (Exception e) {
				result.UpdateResult(LogTest.Error(e.Message));
			}finally{
				// On any stop, whether passed or failed, both end flags are set. This means the
				// next FindRange call goes to FindRange1 rather than repeating this move.
				if(dut.ProcessingStatus == enumProcessingStatus.Stop){
					if(result.status==TestResult.enumTestStatus.Fail){
						LogTest.Error(tilt.Information.SubunitID + " has failed to detect end-position during 'Range-Testing' due to: " +result.results);
					}
					// Sent unconditionally on stop, and its result is not merged into the test
					// result.
					SendVendorCommand(a, (byte)AISG.Logger.enumProprietary.MoveSingleDirectionDisableAutoReset);
					tilt.MovedToEndPosition = true;
					dut.MovedToEndPosition = true;
					dut.MoveEndTime = System.DateTime.Now;
				}
				a.Result.UpdateResult(result);
			}
			return result;
		}

	}	
}
