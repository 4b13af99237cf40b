/*
 * Base for tree behaviours in which an employee works on a Job. On entry the job must exist and
 * still be relevant; it must also be workable, except when multiplayer state is being restored.
 * Otherwise the behaviour fails before base setup runs. After that it listens for the job's
 * removal and marks the employee as working on it. Leaving undoes both. Finishing reports the job
 * to the agency; failing, or removal without finishing, rejects it as impossible.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public abstract class ExecuteJobBehaviour : TreeBehaviour {
  [NonSerialized]
  [SerializedReference]
  public Job job;

  public override void onChangeToThisBehaviour(
      PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext
  ) {
    if (
        job == null || job.hasBecomeIrrelevant() || (
            !(isDeserialized && serializationContext.isContext(SerializationContext.Context.Multiplayer)) &&
            !job.canBeWorkedOn()
        )
    ) {
      onFailed();
      return;
    }

    base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);

    // Removal without finishing triggers onFailed through onJobRemoved.
    job.OnRemoved.immediateEvent += onJobRemoved;
    job.setBeingWorkedOnBy((Employee) person);
  }

  public override void onChangeAwayFromThisBehaviour() {
    base.onChangeAwayFromThisBehaviour();

    if (job != null) {
      job.OnRemoved.immediateEvent -= onJobRemoved;
      job.onNotBeingWorkedOnAnymore();
    }
  }

  private void onJobRemoved(bool finished) {
    if (!finished) {
      onFailed();
    }
  }

  protected override void onFinished() {
    base.onFinished();
    gameController.park.jobAgency.onJobFinished(job);
  }

  protected override void onFailed() {
    base.onFailed();
    gameController.park.jobAgency.rejectJob((Employee) person, job, JobAgency.RejectionReason.IMPOSSIBLE);
  }
}
