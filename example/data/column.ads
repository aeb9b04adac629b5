<?xml version="1.0" encoding="utf-8"?>
<!-- Sample results, in the results-database stand-in's XML form -->
<Record name="Top" type="AdbTopRecord">
  <Record name="Flowsheet" type="AdbFlowsheet">
    <Record name="Blocks" type="Array of AdbBlock">
      <Record name="COL" type="AdbAPRadFrac">
        <Record name="CondenserDuty" type="double" value="-38000" unitrow="5"/>
        <Record name="Stages" type="Array of AdbStage">
          <Record name="1" type="AdbStage">
            <Record name="Temp" type="double" value="338.15" unitrow="1"/>
          </Record>
          <Record name="12" type="AdbStage">
            <Record name="Temp" type="double" value="372.15" unitrow="1"/>
          </Record>
        </Record>
      </Record>
    </Record>
    <Record name="Streams" type="Array of AdbStream">
      <Record name="TOP" type="AdbAPMaterialStream">
        <Record name="MassFlow" type="double" value="0.35" unitrow="2"/>
      </Record>
    </Record>
  </Record>
</Record>
