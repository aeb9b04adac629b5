<?xml version="1.0" encoding="utf-8"?>
<!-- Results file made by hand, in the results-database stand-in's XML form -->
<Record name="Top" type="AdbTopRecord">
  <Record name="Flowsheet" type="AdbFlowsheet">
    <Record name="Blocks" type="Array of AdbBlock">
      <Record name="B1" type="AdbAPHeater">
        <Record name="Duty" type="double" value="1000" unitrow="5"/>
      </Record>
      <Record name="B2" type="AdbAPRadFrac">
        <Record name="Duty" type="double" value="3600" unitrow="5"/>
        <Record name="NStages" type="int" value="10"/>
        <Record name="Method" type="string" value="NRTL"/>
        <Record name="Parent" type="AdbFlowsheet"/>
        <Record name="Stages" type="Array of AdbStage">
          <Record name="1" type="AdbStage">
            <Record name="Temp" type="double" value="351.15" unitrow="1"/>
            <Record name="Pres" type="double" value="101325" unitrow="0"/>
          </Record>
          <Record name="2" type="AdbStage">
            <Record name="Temp" type="double" value="361.15" unitrow="1"/>
          </Record>
        </Record>
      </Record>
      <Record name="H1" type="AdbHierarchy">
        <Record name="SubFlowsheets" type="Array of AdbFlowsheet">
          <Record name="H1" type="AdbFlowsheet">
            <Record name="Parent" type="AdbFlowsheet"/>
            <Record name="Streams" type="Array of AdbStream">
              <Record name="S4" type="AdbAPMaterialStream">
                <Record name="Temp" type="double" value="353.15" unitrow="1"/>
              </Record>
            </Record>
          </Record>
        </Record>
      </Record>
    </Record>
    <Record name="Streams" type="Array of AdbStream">
      <Record name="S3" type="AdbAPMaterialStream">
        <Record name="Temp" type="double" value="363.15" unitrow="1"/>
        <Record name="MassFlow" type="double" value="0.5" unitrow="2"/>
      </Record>
    </Record>
  </Record>
</Record>
